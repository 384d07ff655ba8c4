/*
 * Lists the machine's active IPv4 network interfaces in a modal dialog so the user can pick the
 * address a server should use. The constructor builds the controls first and then fills the combo
 * box, because loading selects the first entry and its selection handler writes to the details
 * label and the OK button. Candidates are ranked physical before virtual, then by adapter type,
 * then by link speed. The chosen address is exposed through SelectedIP, which callers read after
 * the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace OCRNotesTray.Forms
{
    /// <summary>
    /// Formulário para seleção inteligente de interface de rede
    /// </summary>
    public class NetworkSelectionForm : Form
    {
        private ComboBox _networkComboBox;
        private Label _detailsLabel;
        private Button _okButton;
        private Button _cancelButton;
        private Button _refreshButton;
        
        /// <summary>
        /// Set only by the combo box selection handler, and null when no valid item is selected.
        /// </summary>
        public string SelectedIP { get; private set; }
        
        public NetworkSelectionForm()
        {
            InitializeComponent();
            LoadNetworkInterfaces();
        }
        
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // Configurações do formulário
            this.Text = "Selecionar Interface de Rede";
            this.Size = new Size(500, 350);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            
            // Label principal
            var titleLabel = new Label
            {
                Text = "🌐 Selecione a interface de rede para o servidor:",
                Location = new Point(20, 20),
                Size = new Size(450, 25),
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.FromArgb(33, 150, 243)
            };
            this.Controls.Add(titleLabel);
            
            // ComboBox de interfaces
            _networkComboBox = new ComboBox
            {
                Location = new Point(20, 50),
                Size = new Size(380, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 9F)
            };
            _networkComboBox.SelectedIndexChanged += NetworkComboBox_SelectedIndexChanged;
            this.Controls.Add(_networkComboBox);
            
            // Botão de refresh
            _refreshButton = new Button
            {
                Text = "🔄",
                Location = new Point(410, 50),
                Size = new Size(30, 25),
                Font = new Font("Segoe UI", 8F),
                BackColor = Color.LightBlue,
                FlatStyle = FlatStyle.Flat
            };
            _refreshButton.Click += RefreshButton_Click;
            this.Controls.Add(_refreshButton);
            
            // Label de detalhes
            _detailsLabel = new Label
            {
                Location = new Point(20, 90),
                Size = new Size(450, 150),
                Font = new Font("Consolas", 9F),
                ForeColor = Color.DarkGray,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.FromArgb(248, 249, 250),
                Padding = new Padding(10),
                Text = "Selecione uma interface para ver os detalhes..."
            };
            this.Controls.Add(_detailsLabel);
            
            // Botões de ação
            _okButton = new Button
            {
                Text = "✅ Usar Esta Interface",
                Location = new Point(250, 260),
                Size = new Size(150, 35),
                Font = new Font("Segoe UI", 9F),
                BackColor = Color.FromArgb(33, 150, 243),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Enabled = false
            };
            _okButton.Click += OkButton_Click;
            this.Controls.Add(_okButton);
            
            _cancelButton = new Button
            {
                Text = "❌ Cancelar",
                Location = new Point(100, 260),
                Size = new Size(120, 35),
                Font = new Font("Segoe UI", 9F),
                BackColor = Color.Gray,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            _cancelButton.Click += (s, e) => { this.DialogResult = DialogResult.Cancel; };
            this.Controls.Add(_cancelButton);
            
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// Also runs from the refresh button, so it clears the combo box before rebuilding it from
        /// a fresh system query.
        /// </summary>
        private void LoadNetworkInterfaces()
        {
            _networkComboBox.Items.Clear();
            
            var interfaces = new List<NetworkInterfaceInfo>();
            
            // Obtém todas as interfaces de rede
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interfaces that are up and not loopback can serve as candidates.
                if (nic.OperationalStatus == OperationalStatus.Up && 
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        // Keeps IPv4 addresses only, since IPv6 entries fail the InterNetwork
                        // test.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && 
                            !System.Net.IPAddress.IsLoopback(ip.Address))
                        {
                            var info = new NetworkInterfaceInfo
                            {
                                Name = nic.Name,
                                Description = nic.Description,
                                IP = ip.Address.ToString(),
                                Type = nic.NetworkInterfaceType,
                                IsVirtual = IsVirtualInterface(nic.Description.ToLower(), nic.Name.ToLower()),
                                Speed = nic.Speed,
                                Interface = nic
                            };
                            
                            interfaces.Add(info);
                            // Stops after the first matching address, so an interface holding
                            // several IPv4 addresses appears only once, with its first one.
                            break;
                        }
                    }
                }
            }
            
            // Ordena: interfaces físicas primeiro, depois por tipo e velocidade
            var sortedInterfaces = interfaces
                .OrderBy(i => i.IsVirtual ? 1 : 0)
                .ThenByDescending(i => GetTypePriority(i.Type))
                .ThenByDescending(i => i.Speed)
                .ToList();
            
            // Adiciona ao ComboBox
            foreach (var info in sortedInterfaces)
            {
                string displayText = $"{info.IP} - {info.Name}";
                if (info.IsVirtual)
                {
                    displayText += " (Virtual)";
                }
                
                _networkComboBox.Items.Add(new ComboBoxItem 
                { 
                    Text = displayText, 
                    Value = info 
                });
            }
            
            // Seleciona a primeira (melhor) opção
            if (_networkComboBox.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which fills the details and
                // enables OK without any user action.
                _networkComboBox.SelectedIndex = 0;
            }
        }
        
        /// <summary>
        /// Flags an interface as virtual when any keyword appears as a substring of its description
        /// or name, so short keywords also match inside longer words.
        /// </summary>
        private bool IsVirtualInterface(string description, string name)
        {
            var virtualKeywords = new[]
            {
                "virtual", "vmware", "virtualbox", "vbox", "hyper-v", "docker",
                "vethernet", "wsl", "tap", "tun", "vpn", "hamachi", "loopback",
                "microsoft km-test", "teredo", "isatap", "6to4", "bluetooth",
                "npcap", "winpcap", "bridge", "vnic", "vswitch"
            };
            
            return virtualKeywords.Any(keyword => description.Contains(keyword) || name.Contains(keyword));
        }
        
        /// <summary>
        /// Higher values sort first because the caller orders descending; for example Ethernet
        /// (100) ranks above Wireless80211 (80), and every unlisted type gets 50.
        /// </summary>
        private int GetTypePriority(NetworkInterfaceType type)
        {
            return type switch
            {
                NetworkInterfaceType.Ethernet => 100,
                NetworkInterfaceType.GigabitEthernet => 90,
                NetworkInterfaceType.Wireless80211 => 80,
                NetworkInterfaceType.FastEthernetT => 70,
                _ => 50
            };
        }
        
        private void NetworkComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selected = _networkComboBox?.SelectedItem as ComboBoxItem;
            if (selected?.Value is NetworkInterfaceInfo info)
            {
                ShowInterfaceDetails(info);
                _okButton.Enabled = true;
                SelectedIP = info.IP;
            }
            else
            {
                _okButton.Enabled = false;
                SelectedIP = null;
            }
        }
        
        private void ShowInterfaceDetails(NetworkInterfaceInfo info)
        {
            // Speed is in bits per second, and integer division by one million gives whole Mbps,
            // for example 1,000,000,000 becomes 1000 Mbps; a speed of 0 or less shows as unknown.
            // Status is read live from the stored interface.
            _detailsLabel.Text = $"📍 Detalhes da Interface:\n\n" +
                         $"Nome: {info.Name}\n" +
                         $"Descrição: {info.Description}\n" +
                         $"IP: {info.IP}\n" +
                         $"Tipo: {info.Type}\n" +
                         $"Velocidade: {(info.Speed > 0 ? $"{info.Speed / 1000000} Mbps" : "Desconhecida")}\n" +
                         $"Virtual: {(info.IsVirtual ? "Sim" : "Não")}\n" +
                         $"Status: {info.Interface.OperationalStatus}\n\n" +
                         $"💡 {(info.IsVirtual ? "⚠️ Interface virtual detectada" : "✅ Interface física recomendada")}";
        }
        
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            LoadNetworkInterfaces();
        }
        
        private void OkButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, and callers then read SelectedIP.
            this.DialogResult = DialogResult.OK;
        }
        
        private class ComboBoxItem
        {
            public string Text { get; set; } = "";
            public NetworkInterfaceInfo Value { get; set; }
            /// <summary>
            /// The ComboBox shows each item through ToString, so this controls the visible text.
            /// </summary>
            public override string ToString() => Text;
        }
        
        private class NetworkInterfaceInfo
        {
            public string Name { get; set; } = "";
            public string Description { get; set; } = "";
            public string IP { get; set; } = "";
            public NetworkInterfaceType Type { get; set; }
            public bool IsVirtual { get; set; }
            public long Speed { get; set; }
            /// <summary>
            /// Kept so the details view can show the interface's current operational status.
            /// </summary>
            public NetworkInterface Interface { get; set; }
        }
    }
}
