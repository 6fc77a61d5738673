using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixrodor.Overlay.Tests
{
	/// <summary>
	/// Drives the test thread's windows: pumps their messages, opens forms and reads the screen.
	/// </summary>
	internal static class Ui
	{
		/// <summary>
		/// Pumps window messages until the condition holds, for at most 10 seconds; returns
		/// whether it held.
		/// </summary>
		public static bool Until(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > 10000)
					return false;
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return true;
		}

		/// <summary>
		/// Pumps window messages for the given time.
		/// </summary>
		public static void Pump(int milliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			Until(() => watch.ElapsedMilliseconds >= milliseconds);
		}

		/// <summary>
		/// Shows a form of the given type at the given screen bounds.
		/// </summary>
		public static T Show<T>(T form, Rectangle bounds, Color back) where T : Form
		{
			form.FormBorderStyle = FormBorderStyle.None;
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = bounds;
			form.BackColor = back;
			form.Show();
			Pump(300);
			return form;
		}

		/// <summary>
		/// The color that the screen shows at the given point.
		/// </summary>
		public static int ScreenPixel(int x, int y)
		{
			using (Bitmap pixel = new Bitmap(1, 1))
			{
				using (Graphics graphics = Graphics.FromImage(pixel))
					graphics.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
				return pixel.GetPixel(0, 0).ToArgb();
			}
		}
	}
}
