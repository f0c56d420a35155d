/*
 * Turns a 32-bit image into one ready for GIF output. Each pixel's alpha is forced to 0 or 255 by
 * comparing it with Threshold. The first pixel made transparent is remembered in TransparentPoint.
 * The result is handed to an octree quantizer with the chosen dither level, which produces the
 * palette image.
 */
namespace FractalGenerator
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;

	public sealed class GIFQuality
	{
		private int threshold;
		private int dithering;

		/// <summary>
		/// GIFにするための透明色のピクセル位置
		/// </summary>
		private Point point = new Point(-1, -1);
		
		public void Init(){
			Threshold = 128;
			Dithering = 7;
		}

		public GIFQuality() {
			Init();
		}

		/// <summary>
		/// Defaults are set before the caller's values, so an out-of-range argument leaves 128 or 7
		/// in place.
		/// </summary>
		public GIFQuality(int t, int d) {
			Init();
			Threshold = t;
			Dithering = d;
		}

		public int Threshold {
			get { return threshold; }
			set { 
				// Values outside 0 to 255 are ignored, and the previous threshold is kept.
				if (0 <= value && value < 256) { threshold = value; }
			} 
		}

		public int Dithering {
			get { return dithering; }
			set { 
				if (0 <= value && value <= 8) { dithering = value; }
			} 
		}

		public Point TransparentPoint {
			get { return point; }
		}

		/// <summary>Apply filter to an image (return new image)</summary>
		public unsafe Bitmap Apply(Bitmap srcImg) {
			int width = srcImg.Width;
			int height = srcImg.Height;

			Bitmap p32Img = (Bitmap) srcImg.Clone();
			BitmapData data = p32Img.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			BitmapData src = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

			int offset = src.Stride - width * 4;
			byte* srcRow = (byte*) src.Scan0.ToPointer();
			byte* outRow = (byte*) data.Scan0.ToPointer();

			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					// Alpha below the threshold becomes fully transparent and the rest fully
					// opaque; with 128, alpha 127 gives 0 and alpha 128 gives 255.
					if (*(srcRow + 3) < threshold) {
						*(outRow + 3) = 0;
						// Only the first such pixel in row-major order is recorded, while the
						// point still holds its initial -1, -1.
						if (point.X == -1 || point.Y == -1) {
							point = new Point(x, y);
						}
					} else {
						*(outRow + 3) = 255;
					}
					
					srcRow += 4;
					outRow += 4;
				}
				srcRow += offset;
				outRow += offset;
			}

			p32Img.UnlockBits(data);
			srcImg.UnlockBits(src);
	
			dithering = Math.Max(0, Math.Min(8, dithering));

			Quantize.OctreeQuantizer o = new Quantize.OctreeQuantizer(255, 8);
			o.DitherLevel = dithering;
			Bitmap p1Img = o.Quantize(p32Img);
			p32Img.Dispose();
			return p1Img;
				
		}
	}
}
