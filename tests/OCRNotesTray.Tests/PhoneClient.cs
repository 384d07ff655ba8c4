using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using OCRNotesTray.Controllers;
using OCRNotesTray.Models;
using OCRNotesTray.Services;
using Xunit;

namespace OCRNotesTray.Tests;

/// <summary>
/// Faz o papel do app do telefone num teste: TCP em loopback, quadros com 4 bytes de tamanho
/// (little-endian) e texto UTF-8.
/// </summary>
public sealed class PhoneClient : IDisposable
{
    private readonly TcpClient _tcp;
    private readonly NetworkStream _stream;

    private PhoneClient(TcpClient tcp)
    {
        _tcp = tcp;
        _tcp.ReceiveTimeout = 10000;
        _stream = tcp.GetStream();
    }

    /// <summary>
    /// Conecta como o usuário faria: abre o QR Code pelo controlador e o telefone conecta
    /// enquanto a janela está aberta. Volta quando o controlador terminou.
    /// </summary>
    public static PhoneClient Connect(ApplicationController app, string deviceName = "Test phone")
    {
        var phone = Task.Run(async () =>
        {
            // O telefone lê o QR Code: espera a janela aparecer
            while (!Application.OpenForms.Cast<Form>().Any(f => f.Text.StartsWith("QR Code") && f.Visible))
                await Task.Delay(50);
            var tcp = new TcpClient();
            await tcp.ConnectAsync(IPAddress.Loopback, SocketServer.DEFAULT_PORT);
            var client = new PhoneClient(tcp);
            client.Send(JsonSerializer.Serialize(new DeviceConnection { DeviceName = deviceName, DeviceId = "test-" + deviceName, IPAddress = "127.0.0.1" }));
            Assert.Equal("PLAIN:CONNECTION_CONFIRMED", client.Receive());
            return client;
        });
        Assert.True(app.StartServerAndShowQRAsync().Result);
        return phone.Result;
    }

    public void Send(string text)
    {
        var data = Encoding.UTF8.GetBytes(text);
        _stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
        _stream.Write(data, 0, data.Length);
    }

    public string Receive()
    {
        var length = BitConverter.ToInt32(ReadExactly(4), 0);
        return Encoding.UTF8.GetString(ReadExactly(length));
    }

    private byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        for (int read = 0, n; read < count; read += n)
            if ((n = _stream.Read(buffer, read, count - read)) == 0)
                throw new IOException("Conexão fechada");
        return buffer;
    }

    public void Dispose() => _tcp.Close();
}
