/*
 * Helpers for the user interface and the system. They turn opacity percentages into alpha values
 * and ImageAttributes, and find the default browser from the registry. They also show an image
 * open dialog, pick a temporary folder, and fit an image into a panel without changing its aspect
 * ratio. The two FitPicture layers chain: the panel version computes the rectangle with the
 * geometric one, then positions, sizes and fills the PictureBox.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FractalGenerator {
	public class Util {
		public Util() {
		}

		public static int GetAlpha(int opacity) {
			// Maps 0 to 100 onto 0 to 255 with truncation; 50 gives 127, since 127.5 is cut.
			return (int) (opacity * 255.0 / 100.0);
		}
	
		public static string GetDefaultBrowser() {
			string browser = String.Empty;
			RegistryKey key = null;
			try {
				// Exceptions such as a missing key propagate to the caller; the finally block only
				// closes the key.
				key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
				browser = key.GetValue(null).ToString().ToLower().Replace("\"", "");
				
				// Quotes are removed first; when arguments follow the executable, everything after
				// the last .exe is cut, so "c:\app\b.exe" %1 becomes c:\app\b.exe.
				if (!browser.EndsWith("exe")) {
					browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
				}
			} finally {
				if (key != null) {
					key.Close();
				}
			}
			return browser;
		}

		/// <summary>
		/// Opacityを指定してImageAttributesを返す
		/// </summary>
		/// <param name="opacity">不透明度(0-100)</param>
		public static ImageAttributes GetImageAttributes(int opacity) {
			ImageAttributes imageAttributes = new ImageAttributes();
			ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix();
			colorMatrix.Matrix00 = colorMatrix.Matrix11 = colorMatrix.Matrix22 = colorMatrix.Matrix44 = 1.0F;	//各成分はデフォルト値（１）
			// Matrix33 scales alpha, so opacity 50 halves each pixel's existing alpha while RGB
			// passes through.
			colorMatrix.Matrix33 = opacity/100.0F;
			imageAttributes.SetColorMatrix(colorMatrix);
			return imageAttributes;
		}

		/// <summary>
		/// OpenFileDialogで、ファイルパスを選択
		/// </summary>
        public static string OpenFile(string filename, bool pas) {
            string s = "";
			try {
                OpenFileDialog od = new OpenFileDialog();
                od.Filter = OpenDialogFilter(pas);
                od.FileName = filename;
                
                if (od.ShowDialog() == DialogResult.OK) {
                    // The result is empty on cancel, on a blank name or on any error.
                    if (od.FileName.Trim() != "") {
                        s = od.FileName.Trim();
                    }
			    }
			    od.Dispose();
			    od = null;
			} catch {}
			return s;
		}

		/// <summary>
		/// OpenFileDialogで、ファイルフィルタを返す
		/// </summary>
        public static string OpenDialogFilter(bool pas) {
            string s = "All Files (*.*)|*.*|";
            
            // Inserting this entry shifts the one-based FilterIndex of every later entry by one.
            if (pas) {
                s += "Pop Art Studio Files (*.pas)|*.pas|";
            }

            s += "GIF (*.gif)|*.gif|JPG (*.jpg,*.jpeg)|*.jpg;*.jpeg|PNG (*.png)|*.png|BMP (*.bmp)|*.bmp|"
            + "TIFF (*.tif, *.tiff)|*.tif;*.tiff|Photoshop (*.psd)|*.psd|SVG (*.svg)|*.svg|ICO (*.ico)|*.ico";

			return s;
		}

		/// <summary>
		/// 一時フォルダを返す
		/// </summary>
		public static string TempFolder() {
			// The Temp folder beside local application data is tried first, then My Pictures, then
			// the drive root.
			string dir = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"..\Temp"));
			if (!Directory.Exists(dir)) {
				dir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			}
			if (!Directory.Exists(dir)) {
				dir = @"C:\";
			}
			return dir;
		}

		/// <summary>
		/// (width,height)の画像を、rectの内部に収まるようにフィットさせた矩形を返す
		/// </summary>
		public static RectangleF FitPicture(Rectangle rect, int width, int height, int d) {
			RectangleF rct = rect;
			try {
				// d is a margin on every side; if it leaves no room, the original rectangle is
				// returned.
				int w = rect.Width - 2*d;
				int h = rect.Height - 2*d;
				if (w <= 0 || h <= 0) {
					return rect;
				}
				// Smaller images are not enlarged. For a 216x116 rect with d 8, w is 200 and h is
				// 100; a 400x100 image gives 200*100 < 100*400, so it becomes 200x50, placed at 8,
				// 33.
				if (width <= w && height <= h) {
					rct.Width = width;
					rct.Height = height;
				} else {
					int a = w * height;
					int b = h * width;
					if (a < b) {
						rct.Width = w;
						rct.Height = (float) height * w / width;
					} else {
						rct.Height = h;
						rct.Width = (float) width * h / height;
					}
				}
				// Offsets start from 0, not from rect.X, so the result is relative to the
				// rectangle's own origin, as with a ClientRectangle.
				rct.X = (rect.Width - rct.Width)/2;
				rct.Y = (rect.Height - rct.Height)/2;
			} catch {
			}
			return rct;
		}

		/// <summary>
		/// 指定したパネルの内部に、画像を、縦横比を変えずに、フィットさせる
		/// </summary>
		public static void FitPicture(Panel panel, PictureBox pic, Bitmap bm) {
			// Uses an 8-pixel margin.
			FitPicture(panel, pic, bm, 8);
		}

		public static void FitPicture(Panel panel, PictureBox pic, Bitmap bm, int d) {
			if (bm == null) {
				return;
			}
			try {
				RectangleF rct = FitPicture(panel.ClientRectangle, bm.Width, bm.Height, d);
				pic.Location = new Point((int) rct.X, (int) rct.Y);
				pic.Size = new Size((int) rct.Width, (int) rct.Height);
				pic.Image = bm;
				pic.Refresh();
			} catch {
			}
		}
	}
}
