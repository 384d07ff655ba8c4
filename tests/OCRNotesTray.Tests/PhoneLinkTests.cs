/*
 * Connects a test phone client to ApplicationController and checks the phone link end to end. It
 * covers connection and disconnection statuses, history items and synced clipboard text sent as
 * framed JSON, each incoming message type, the listening port, phone text saved after the history
 * window closed, and the scan button of the known devices dialog. Frames from the PC start with
 * PLAIN: followed by a serialized Message, which Frame unpacks.
 */
using System.Text.Json;
using System.Windows.Forms;
using Clipboard = System.Windows.Forms.Clipboard;
using Message = OCRNotesTray.Models.Message;
using Timer = System.Windows.Forms.Timer;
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
            // O status de conectado chega pelo thread do servidor, logo depois de a janela fechar
            Assert.True(Ui.PumpUntil(() => statuses.Count == 2));
            // Exactly two statuses must arrive, in this order; a repeated status or a missing
            // waiting status fails.
            Assert.Equal(new[] { "Aguardando conexão...", "Conectado: Pixel" }, statuses);
            Assert.Contains(app.GetKnownDevices(), d => d.DeviceName == "Pixel");
        }

        Assert.True(Ui.PumpUntil(() => !app.IsConnected && statuses.Last() == "Desconectado"));
        // The extra half second lets any duplicate disconnected status arrive before the count.
        Ui.PumpUntil(() => false, 500);
        Assert.Single(statuses, "Desconectado"); // uma desconexão, um aviso
        app.StopServer();
    }

    [Fact]
    public void HistoryItemIsSentToThePhoneAsClipboardSync()
    {
        using var app = new ApplicationController();
        using var phone = PhoneClient.Connect(app);

        // .Result blocks this thread until the send completes.
        Assert.True(app.SendHistoryItemToAndroidAsync(new ClipboardItem { Content = "para o telefone" }).Result);

        var message = Frame(phone);
        Assert.Equal(MessageType.ClipboardSync, message.Type);
        Assert.Equal("para o telefone", message.Content);
        app.StopServer();
    }

    [Fact]
    public void ServerListensOnTheRequestedPort()
    {
        using var link = new CommunicationController();
        Assert.True(link.StartServerAsync("127.0.0.1", 8895).Result);
        using var tcp = new System.Net.Sockets.TcpClient();
        // Connect throws if nothing listens on 8895, which fails the test.
        tcp.Connect(System.Net.IPAddress.Loopback, 8895);
        link.StopServer();
    }

    [Fact]
    public void ScanInKnownDevicesShowsItOnTheScanButton()
    {
        using var app = new ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        using var tray = new OCRNotesTray.Views.TrayView(app);
        // Lists every nested control depth first, each one before its own children, so buttons
        // inside panels are found.
        static IEnumerable<Control> Within(Control c) => c.Controls.Cast<Control>().SelectMany(x => Within(x).Prepend(x));
        string? shown = null;
        var timer = new Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            // O diálogo é modal: o usuário aperta o botão de procurar e o lê
            timer.Stop();
            // The form opened last is taken to be the known devices dialog.
            var dialog = Application.OpenForms.Cast<Form>().Last();
            var scan = Within(dialog).OfType<Button>().First(b => b.Text == app.Localization.GetString("known_devices.scan"));
            scan.PerformClick();
            // Read right after the click, before the dialog closes, while the scan is under way.
            shown = scan.Text;
            dialog.Close();
        };
        timer.Start();
        // The handler is private, so it is invoked by reflection; the call returns only after the
        // timer above closes the modal dialog.
        tray.GetType().GetMethod("OnShowKnownDevices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(tray, new object?[] { null, EventArgs.Empty });

        Assert.Equal(app.Localization.GetString("known_devices.scanning"), shown);
    }

    private static Message Frame(PhoneClient phone)
    {
        var frame = phone.Receive();
        Assert.StartsWith("PLAIN:", frame);
        // Substring(6) drops the six characters of PLAIN: and the rest is deserialized.
        return JsonSerializer.Deserialize<Message>(frame.Substring(6))!;
    }

    [Fact]
    public void EachPhoneMessageIsHandled()
    {
        using var app = new ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        var notes = new List<string>();
        app.OnNoteReceived += m => notes.Add(m.Content);
        using var phone = PhoneClient.Connect(app);

        phone.Send("{\"Type\":\"ClipboardSync\",\"Content\":\"texto do telefone\"}");
        Assert.True(Ui.PumpUntil(() => app.ClipboardHistory.Any(i => i.Content == "texto do telefone" && i.Source == "Android")));
        // Synced phone text also lands on the PC clipboard.
        Assert.Equal("texto do telefone", Clipboard.GetText());

        phone.Send("{\"Type\":\"NoteShare\",\"Content\":\"nota do telefone\"}");
        Assert.True(Ui.PumpUntil(() => notes.Contains("nota do telefone")));
        // A shared note also enters the history.
        Assert.Contains(app.ClipboardHistory, i => i.Content == "nota do telefone");

        phone.Send("{\"Type\":\"StatusRequest\",\"Content\":\"\"}");
        Assert.Equal(MessageType.StatusResponse, Frame(phone).Type);

        // Sent with a lowercase type key; the reply must still mention HeartbeatResponse.
        phone.Send("{\"type\":\"Heartbeat\"}");
        Assert.Contains("HeartbeatResponse", phone.Receive());
        app.StopServer();
    }

    [Fact]
    public void PhoneTextAfterTheHistoryWindowClosedIsSaved()
    {
        using var app = new ApplicationController();
        Ui.PumpUntil(() => false, 1500); // o histórico do banco termina de carregar
        using (var history = new OCRNotesTray.Forms.ClipboardHistoryForm())
        {
            history.SetApplicationController(app);
            history.Show();
            // The window is closed before the phone connects, so the later save must not depend on
            // it being open.
            history.Close();
        }
        using var phone = PhoneClient.Connect(app);

        phone.Send("{\"Type\":\"ClipboardSync\",\"Content\":\"depois da janela\"}");
        Assert.True(Ui.PumpUntil(() => app.ClipboardHistory.Any(i => i.Content == "depois da janela")));
        Ui.PumpUntil(() => false, 500); // gravado no banco
        using var database = new OCRNotesTray.Services.DatabaseService();
        // A fresh DatabaseService reads the last 500 entries, which shows the text was written to
        // the database and not only kept in memory.
        Assert.Contains(database.GetClipboardHistoryAsync(500).Result, e => e.Content == "depois da janela");
        app.StopServer();
    }

    [Fact]
    public void WithSyncOnTheNextClipboardChangeGoesToThePhone()
    {
        using var app = new ApplicationController();
        using var phone = PhoneClient.Connect(app);
        app.ToggleClipboardSync();
        Assert.True(app.IsClipboardSyncEnabled);

        Clipboard.SetText("copiado no PC");
        // Receive blocks, so it runs on a pool thread while this thread pumps until the frame
        // arrives.
        var sent = Task.Run(() => Frame(phone));
        Assert.True(Ui.PumpUntil(() => sent.IsCompleted));
        Assert.Equal(MessageType.ClipboardSync, sent.Result.Type);
        Assert.Equal("copiado no PC", sent.Result.Content);
        app.StopServer();
    }
}
