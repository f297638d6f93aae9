/*
 * Collects where the VNC server is and how the proxy should listen, then runs the proxy from the
 * Start and Stop buttons. Start builds a VNCController, connects it, and hands it to a
 * SocketServer listening on the proxy port; the status label then names the remote desktop. Stop
 * and closing the window both go through StopProxy. Any exception from parsing the ports or
 * connecting ends up as the status text.
 */
namespace ActiveViewerProxy
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	
	/// <summary>
	/// Main window: where the VNC server is, how the proxy listens, Start and Stop.
	/// </summary>
	public class Form1 : Form
	{
		/// <summary>
		/// True unless a valid key file lies beside the program; every rectangle then carries
		/// the DEMO mark.
		/// </summary>
		public static bool isDemo = !KeyGen.Verify(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.key"));
		
		public TextBox vncHost;
		public TextBox vncPort;
		public TextBox vncPassword;
		public TextBox listenPort;
		public TextBox listenPassword;
		public Button startButton;
		public Button stopButton;
		public Label status;
		
		private VNCController controller = null;
		private SocketServer server = null;
		
		public Form1()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Lays out one caption and one text box per row, 28 pixels apart, with the box 3 pixels
		/// above its caption's top so the two line up.
		/// </summary>
		private TextBox AddField(string label, string text, int row)
		{
			Label caption = new Label();
			caption.Text = label;
			caption.Location = new Point(12, 15 + row * 28);
			caption.Size = new Size(130, 20);
			TextBox box = new TextBox();
			box.Text = text;
			box.Location = new Point(150, 12 + row * 28);
			box.Size = new Size(160, 20);
			this.Controls.Add(caption);
			this.Controls.Add(box);
			return box;
		}
		
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.vncHost = AddField("VNC host", "localhost", 0);
			this.vncPort = AddField("VNC port", "5900", 1);
			this.vncPassword = AddField("VNC password", "", 2);
			this.vncPassword.PasswordChar = '*';
			this.listenPort = AddField("Proxy port", "8080", 3);
			this.listenPassword = AddField("Proxy password", "", 4);
			this.listenPassword.PasswordChar = '*';
			this.startButton = new Button();
			this.startButton.Text = "Start";
			this.startButton.Location = new Point(150, 155);
			this.startButton.Click += new EventHandler(this.startButton_Click);
			this.stopButton = new Button();
			this.stopButton.Text = "Stop";
			this.stopButton.Enabled = false;
			this.stopButton.Location = new Point(235, 155);
			this.stopButton.Click += new EventHandler(this.stopButton_Click);
			this.status = new Label();
			this.status.Text = "Stopped";
			this.status.Location = new Point(12, 190);
			this.status.Size = new Size(300, 40);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.status);
			this.ClientSize = new Size(325, 240);
			this.Text = "ActiveViewerProxy";
			this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
			this.ResumeLayout(false);
		}
		
		private void startButton_Click(object sender, EventArgs e)
		{
			try
			{
				// int.Parse throws FormatException on empty or non-numeric text; the catch below
				// shows that exception's own message.
				int port = int.Parse(vncPort.Text);
				int proxyPort = int.Parse(listenPort.Text);
				controller = new VNCController(this);
				controller.Host = vncHost.Text;
				controller.Port = port;
				controller.Password = vncPassword.Text;
				// The controller connects before the server is created, so a failed login throws
				// before any listener is started.
				controller.connect();
				server = new SocketServer(this, controller, proxyPort, listenPassword.Text);
				server.start();
				status.Text = "Connected to " + controller.rfb.desktopName + ", listening on port " + proxyPort;
				startButton.Enabled = false;
				stopButton.Enabled = true;
			}
			catch (Exception ex)
			{
				// Buttons are left as they were, so Start stays enabled for another try.
				controller = null;
				status.Text = ex.Message;
			}
		}
		
		private void stopButton_Click(object sender, EventArgs e)
		{
			StopProxy();
			status.Text = "Stopped";
			startButton.Enabled = true;
			stopButton.Enabled = false;
		}
		
		/// <summary>
		/// Stops the listener before disconnecting the controller it was given. Both fields are
		/// nulled, so a second call, such as Stop followed by closing the window, does nothing.
		/// </summary>
		private void StopProxy()
		{
			if (server != null)
			{
				server.stop();
				server = null;
			}
			if (controller != null)
			{
				controller.disconnect();
				controller = null;
			}
		}
		
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			StopProxy();
		}
	}
}
