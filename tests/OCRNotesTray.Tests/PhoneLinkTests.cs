using OCRNotesTray.Controllers;
using OCRNotesTray.Models;
using Xunit;

namespace OCRNotesTray.Tests;

public class PhoneLinkTests
{
    [Fact]
    public void ConnectWaitsForThePhoneThenReportsConnectedAndDisconnected()
    {
        using var app = new ApplicationController();
        var statuses = new List<string>();
        app.OnStatusChanged += statuses.Add;

        using (PhoneClient.Connect(app, "Pixel"))
        {
            Assert.True(app.IsConnected);
            Assert.Equal(new[] { "Aguardando conexão...", "Conectado: Pixel" }, statuses);
            Assert.Contains(app.GetKnownDevices(), d => d.DeviceName == "Pixel");
        }

        Assert.True(Ui.PumpUntil(() => !app.IsConnected && statuses.Last() == "Desconectado"));
        app.StopServer();
    }

    [Fact]
    public void HistoryItemIsSentToThePhoneAsClipboardSync()
    {
        using var app = new ApplicationController();
        using var phone = PhoneClient.Connect(app);

        Assert.True(app.SendHistoryItemToAndroidAsync(new ClipboardItem { Content = "para o telefone" }).Result);

        var frame = phone.Receive();
        Assert.StartsWith("PLAIN:", frame);
        var message = System.Text.Json.JsonSerializer.Deserialize<Message>(frame.Substring(6))!;
        Assert.Equal(MessageType.ClipboardSync, message.Type);
        Assert.Equal("para o telefone", message.Content);
        app.StopServer();
    }
}
