using System.Drawing;
using System.Windows.Forms;

namespace Solvinor.Presentation
{
	/// <summary>
	/// A small borderless window that shows Text at a screen point, Delay milliseconds after ShowTip.
	/// </summary>
	public class HoverTip
	{
		private readonly Timer _timer = new Timer();
		private Point _location;

		public HoverTip()
		{
			TipForm = new HoverTipForm();
			_timer.Tick += delegate { _timer.Stop(); Show(); };
		}

		public HoverTipForm TipForm { get; private set; }
		public int Delay { get; set; }
		/// <summary>Opacity in percent.</summary>
		public int Opacity { get; set; } = 100;
		public string Text { get; set; }

		public void ShowTip(int x, int y)
		{
			_location = new Point(x, y);
			_timer.Stop();
			if (Delay > 0)
			{
				_timer.Interval = Delay;
				_timer.Start();
			}
			else
				Show();
		}

		public void HideTip()
		{
			_timer.Stop();
			TipForm.Hide();
		}

		private void Show()
		{
			TipForm.TextContainer.Text = Text;
			TipForm.Opacity = Opacity / 100.0;
			TipForm.ClientSize = TipForm.TextContainer.Size;
			TipForm.Location = _location;
			TipForm.Show();
		}
	}

	/// <summary>The tip's window: a label on a borderless form that does not take the focus.</summary>
	public class HoverTipForm : Form
	{
		public HoverTipForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			BackColor = SystemColors.Info;
			TextContainer = new Label();
			TextContainer.AutoSize = true;
			TextContainer.MaximumSize = new Size(400, 0);
			TextContainer.Padding = new Padding(3);
			TextContainer.ForeColor = SystemColors.InfoText;
			Controls.Add(TextContainer);
		}

		public Label TextContainer { get; private set; }

		protected override bool ShowWithoutActivation { get { return true; } }
	}
}
