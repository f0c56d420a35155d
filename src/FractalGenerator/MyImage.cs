/*
 * Static bitmap helpers for loading, cloning, creating, resizing, clearing and saving images.
 * Files, streams and embedded resources are loaded into detached 32bpp ARGB copies, and cloning
 * falls back through three methods. New images can be blank or filled at a given resolution, and
 * thumbnails and scaling keep the aspect ratio. Pixels are cleared through locked bits, and images
 * are saved by format name. Most loaders swallow exceptions and return null, so callers must check
 * the result. New images are 32bpp ARGB and default to transparentColor. The GIF branch of Save
 * hands the alpha thresholding and quantization to GIFQuality.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace FractalGenerator
{
	public class MyImage {

		/// <summary>
		/// Fully transparent white, the fill used by every NewImage overload that takes no color.
		/// </summary>
		public static Color transparentColor = Color.FromArgb(0, 255, 255, 255);
		
		/// <summary>
		/// True only for an 8bpp indexed image whose 256 palette entries run from black to white,
		/// with entry i equal to (i, i, i); any other pixel format returns false.
		/// </summary>
		public static bool IsGrayscale(Bitmap bmp) {
			
			bool gray = false;
			if (bmp.PixelFormat == PixelFormat.Format8bppIndexed) {
				ColorPalette palette = bmp.Palette;
				// A palette of fewer than 256 entries is not the grayscale one.
				gray = palette.Entries.Length == 256;
				{
					int i = 0;
					for ( ; gray && i < 256; i++) {
						Color dispPal = palette.Entries[i];
						if ( (dispPal.R != i) || (dispPal.G != i)
						|| (dispPal.B != i)) {
							gray = false;
							break;
						}
					}
				}
			}
			return gray;
		}

		public static void SetGrayscalePalette( Bitmap srcImg)
		{
			if (srcImg.PixelFormat != PixelFormat.Format8bppIndexed) {
				throw new System.ArgumentException();
			}
			ColorPalette palette = srcImg.Palette;
			for (int i = 0 ; i < 256 ; i++) {
				palette.Entries[i] = Color.FromArgb(i, i, i);
			}
			
			// Palette hands out a copy, so the edited entries take effect only when assigned back.
			srcImg.Palette = palette;
		}

		/// <summary>
		/// Any failure, including a resource name that is not found, yields null rather than an
		/// exception.
		/// </summary>
		public static Bitmap FromResource(System.Reflection.Assembly assembly, string name) {
			try {
				using (System.IO.Stream stream = assembly.GetManifestResourceStream(name)) {
					return FromStream(stream);
				}
			} catch {}
			return null;
		}

		public static Bitmap FromResource(string name) {
			return FromResource(System.Reflection.Assembly.GetExecutingAssembly(), name);
		}

		public static Bitmap FromStream(System.IO.Stream stream) {
			//System,Drawing.Bitmap.Clone(Rectangle, PixelFormat)の難点を克服
			Bitmap bm = null;
			try {
				// The decoded bitmap is copied to 32bpp ARGB and then disposed, so the returned
				// image no longer depends on the stream; if copying fails, the stream is decoded
				// again and that bitmap is returned as is.
				Bitmap bm1 = new Bitmap(stream);
				bm = Clone(bm1);
				if (bm1 != null) {
					bm1.Dispose();
					bm1 = null;
				}
			} catch {}
			if (bm == null) {
				try {
					bm = new Bitmap(stream);
				} catch {}
			}
			return bm;
		}

		/// <summary>
		/// 画像ファイルから、System.Drawing.Bitmap を作る
		/// System.Drawing.Bitmap(filename) の難点を克服
		/// </summary>
		public static Bitmap FromFile(string filename) {
			Bitmap bm = null;
			try {
				Bitmap bm1 = null;
				// Names ending in PSD, in any case, are not decoded and give null.
				if (!filename.ToUpper().EndsWith("PSD")) {
					bm1 = new Bitmap(filename);
				}
				if (bm1 != null) {
					// Copying and then disposing the file-backed bitmap releases the file; if the
					// copy fails, the original, still tied to the file, is returned.
					bm = Clone(bm1);
					if (bm == null) {
						bm = bm1;
					} else {
						bm1.Dispose();
						bm1 = null;
					}
				}
			} catch {}
			return bm;
		}

		/// <summary>
		/// srcImg をクローンする
		/// </summary>
		public static Bitmap Clone(Bitmap srcImg) {
			return Clone(srcImg, PixelFormat.Format32bppArgb);
		}

		/// <summary>
		/// srcImg をクローンする
		/// </summary>
		public static Bitmap Clone(Bitmap srcImg, PixelFormat format) {
			if (srcImg == null) {
				return null;
			}
			Bitmap bm = null;
			int width = srcImg.Width;
			int height = srcImg.Height;

			//最初の方法
			try {
				// First attempt: drawing onto a fresh bitmap converts the pixels into the
				// requested format at the source's size.
				bm = new Bitmap(width, height, format);
				Graphics g = Graphics.FromImage(bm);
				g.DrawImage(srcImg, 0, 0, width, height);
				g.Dispose();
				g = null;
			} catch {
				// Graphics cannot draw into an indexed format, so the blank bitmap is dropped.
				if (bm != null) {
					bm.Dispose();
					bm = null;
				}
			}
			
			//二番目の方法
			if (bm == null) {
				try {
					// Second attempt lets GDI+ convert the whole rectangle to the requested
					// format.
					bm = srcImg.Clone(new Rectangle(0, 0, width, height), format);
				} catch {}
			}

			//三番目の方法
			if (bm == null) {
				try {
					if (bm == null) {
						// Last resort keeps the source's own pixel format, so the result may not
						// be in the requested one.
						bm = (Bitmap) srcImg.Clone();
					}
				} catch {}
			}
			
			//解像度
			if (bm != null) {
				try {
					// Resolution is copied last because a bitmap built from a size carries a
					// default DPI; failures here are ignored.
					bm.SetResolution(srcImg.HorizontalResolution, srcImg.VerticalResolution); //解像度
				} catch {}
			}
			return bm;
		}

		/// <summary>
		/// GIF など Indexedフォーマットの画像をクローンする
		/// </summary>
		public static Bitmap CloneIndexed(Bitmap src) {
			int width = src.Width;
			int height = src.Height;

			// Both bitmaps are locked in the source's own format, and the raw bytes, height times
			// the source stride, are copied as one block.
			BitmapData bd1 = src.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, src.PixelFormat);
			
			Bitmap bm = new Bitmap(width, height, src.PixelFormat);
			BitmapData bd2 = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bm.PixelFormat);

			Win32.memcpy(bd2.Scan0, bd1.Scan0, height * bd1.Stride);
			bm.UnlockBits(bd2);
			src.UnlockBits(bd1);

			if (src.PixelFormat == PixelFormat.Format1bppIndexed || src.PixelFormat == PixelFormat.Format4bppIndexed 
			||  src.PixelFormat == PixelFormat.Format8bppIndexed || src.PixelFormat == PixelFormat.Indexed) {
				// The new bitmap starts with its own default palette, so the source entries are
				// copied in and the palette is assigned back.
				ColorPalette spl = src.Palette;
				ColorPalette dpl = bm.Palette;
				int len = spl.Entries.Length;
				for (int i = 0; i < len; i++) {
					dpl.Entries[i] = spl.Entries[i];
				}
				bm.Palette = dpl;
			}
		
			return bm;
		}

		/// <summary>
		/// orgImgから、縮小表示用の空の画像を作る
		/// </summary>
		public static Bitmap CreateThumbnail2(Bitmap orgImg, int width, int height) {
			return CreateThumbnail(orgImg.Width, orgImg.Height, width, height, orgImg.HorizontalResolution, orgImg.VerticalResolution);
		}

		/// <summary>
		/// 画像サイズから、縮小表示用の空の画像を作る
		/// </summary>
		public static Bitmap CreateThumbnail(int bmWidth, int bmHeight, int width, int height, float DpiX, float DpiY) {
			Bitmap bm = null;
			try {
				int wid = width;
				int hei = height;

				// Images that already fit keep their size; otherwise the limiting side is pinned.
				// For 400x200 into 100x100, 100*200 <= 100*400, so width is 100 and height is
				// 100*200/400 = 50; a 200x400 source gives height 100 and width 50.
				if (bmWidth <= width && bmHeight <= height) {
					wid = bmWidth;
					hei = bmHeight;
				} else if (width*bmHeight <= height*bmWidth) {
					wid = System.Math.Min(width, bmWidth);
					hei = wid*bmHeight/bmWidth;
				} else {
					hei = System.Math.Min(height, bmHeight);
					wid = hei*bmWidth/bmHeight;
				}
				// The result is a blank transparent image; failures such as a zero size give null.
				bm = NewImage(wid, hei, DpiX, DpiY);
			} catch {}
			return bm;
		}

		/// <summary>
		/// srcImgを、指定の大きさに縮小した画像を作る
		/// </summary>
		public static Bitmap CreateThumbnail(Bitmap srcImg, int width, int height) {
			Bitmap bm = null;
			try {
				if (srcImg != null) {
					// The empty thumbnail from the size-only overload is filled by a bilinear draw
					// of the whole source.
					bm = CreateThumbnail2(srcImg, width, height);
					Graphics g = Graphics.FromImage(bm);
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
					g.DrawImage(srcImg, 0, 0, bm.Width, bm.Height);
					g.Dispose();
					g = null;
				}
			} catch {}
			return bm;
		}

		public static Bitmap ScaleSmart(Bitmap small, Bitmap large) {
			// Scales large to small's dimensions; small is only measured.
			return ScaleSmart(large, small.Width, small.Height);
		}

		/// <summary>
		/// 画像サイズを変更して新しい画像を作る
		/// </summary>
		public static Bitmap ScaleSmart(Bitmap bm, int w, int h) {
			try {
				Bitmap newImg = NewImage(w, h, bm.HorizontalResolution, bm.VerticalResolution);
				
				// draw bm into newImg with smart scaling
				Graphics g = Graphics.FromImage(newImg);
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;

				Rectangle srcR = new Rectangle(0, 0, bm.Width, bm.Height);
				
				// The image is scaled to cover the whole target and anchored at the top-left, so
				// the overflowing side is clipped. For 400x200 into 100x100, 100*200 < 100*400, so
				// it is drawn at 200x100 and the right half falls outside.
				if (w*bm.Height < h*bm.Width) {
					g.DrawImage(bm, new Rectangle(0, 0, (h*bm.Width)/bm.Height, h), srcR, GraphicsUnit.Pixel);
				} else {
					g.DrawImage(bm, new Rectangle(0, 0, w, (w*bm.Height)/bm.Width), srcR, GraphicsUnit.Pixel);
				}
				g.Dispose();
				g = null;

				return newImg;
			} catch {}
			// On any failure, a blank transparent image of the requested size is returned instead.
			return NewImage(w, h, bm.HorizontalResolution, bm.VerticalResolution);
		}

		/// <summary>
		/// 指定した大きさの、グレイスケール画像を作る
		/// </summary>
		public static Bitmap NewGrayscaleImage(int width, int height) {
			Bitmap bm = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
			SetGrayscalePalette(bm);
			return bm;
		}

		/// <summary>
		/// 指定した大きさの、color で塗りつぶした画像を作る
		/// </summary>
		public static Bitmap NewImage(int width, int height, Color color, float horizontalResolution, float verticalResolution) {
			// Every NewImage overload ends here: a 32bpp ARGB bitmap cleared to color and then
			// given the requested DPI.
			Bitmap bm = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			Graphics g = Graphics.FromImage(bm);
			g.Clear(color);
			g.Dispose();
			g = null;
			bm.SetResolution(horizontalResolution, verticalResolution);
			return bm;
		}

		/// <summary>
		/// orgImg と同じ大きさ、同じ解像度の、透明な画像を作る
		/// </summary>
		public static Bitmap NewImage(Bitmap orgImg) {
			return NewImage(orgImg.Width, orgImg.Height, orgImg.HorizontalResolution, orgImg.VerticalResolution);
		}

		/// <summary>
		/// 指定した大きさの、orgImg と同じ解像度の、透明な画像を作る
		/// </summary>
		public static Bitmap NewImage(Bitmap orgImg, int width, int height) {
			return NewImage(width, height, orgImg.HorizontalResolution, orgImg.VerticalResolution);
		}

		/// <summary>
		/// 指定した大きさの、grphics.xDpi と同じ解像度の、透明な画像を作る
		/// </summary>
		public static Bitmap NewImage(Graphics g, int width, int height) {
			return NewImage(width, height, g.DpiX, g.DpiY);
		}

		/// <summary>
		/// 指定した大きさの、orgImg と同じ解像度の、color = (A,R,G,B) の画像を作る
		/// </summary>
		public static Bitmap NewImage(Bitmap orgImg, int width, int height, Color color) {
			return NewImage(width, height, color, orgImg.HorizontalResolution, orgImg.VerticalResolution);
		}

		/// <summary>
		/// 指定した大きさの、grphics.xDpi と同じ解像度の、color = (A,R,G,B) の画像を作る
		/// </summary>
		public static Bitmap NewImage(Graphics g, int width, int height, Color color) {
			return NewImage(width, height, color, g.DpiX, g.DpiY);
		}

		/// <summary>
		/// orgImg と同じ大きさ、同じ解像度の、color = (A,R,G,B) の画像を作る
		/// </summary>
		public static Bitmap NewImage(Bitmap orgImg, Color color) {
			return NewImage(orgImg.Width, orgImg.Height, color, orgImg.HorizontalResolution, orgImg.VerticalResolution);
		}

		/// <summary>
		/// 指定した大きさ、指定した解像度の、透明な画像を作る
		/// </summary>
		public static Bitmap NewImage(int width, int height, float horizontalResolution, float verticalResolution) {
			return NewImage(width, height, transparentColor, horizontalResolution, verticalResolution);
		}

		/// <summary>
		/// ビットマップの全面を、color で塗りつぶす
		/// </summary>
		public static unsafe void Clear(Bitmap srcImg, Color color) {
			int width = srcImg.Width;
			int height = srcImg.Height;
			
			BitmapData data = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			
			// Stride can exceed width*4 because of row padding, so offset skips the unused bytes
			// at the end of each row.
			int offset = data.Stride - width * 4;
			
			byte* outRow = (byte*) data.Scan0.ToPointer();
			
			for (int y = 0; y < height; y++) {
				// Format32bppArgb is stored in memory as blue, green, red, alpha, which is why the
				// bytes are written at those indexes.
				for (int x = 0; x < width; x++) {
					*(outRow + 2) = color.R;
					*(outRow + 1) = color.G;
					*(outRow + 0) = color.B;
					*(outRow + 3) = color.A;
					outRow += 4;
				}
				outRow += offset;
			}
			srcImg.UnlockBits(data);
		}

		/// <summary>
		/// ビットマップの一部を、透明色で塗りつぶす
		/// </summary>
		public static void Clear(Bitmap srcImg, Rectangle rect) {
			Clear(srcImg, rect, transparentColor);
		}

		/// <summary>
		/// ビットマップの一部を、color で塗りつぶす
		/// </summary>
		public static unsafe void Clear(Bitmap srcImg, Rectangle rect, Color color) {
			try {
				// Only rect is locked, so Scan0 points at its top-left pixel and each row is
				// reached through the full image stride; a rect outside the image makes LockBits
				// throw, and the call does nothing.
				BitmapData data = srcImg.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				byte *outRow = (byte *) data.Scan0.ToPointer();
				for (int y = 0; y < rect.Height; ++y) {
					for (int x = 0; x < rect.Width; ++x) {
						byte *outPixel = outRow + data.Stride * y + x * 4;
						*(outPixel + 2) = color.R;
						*(outPixel + 1) = color.G;
						*(outPixel + 0) = color.B;
						*(outPixel + 3) = color.A;
					}
				}
				srcImg.UnlockBits(data);
			} catch {}
		}
				
		/// <summary>
		/// ImageFormat から、エンコーダ情報を取り出す
		/// </summary>
		public static ImageCodecInfo GetImageCodecInfo(ImageFormat format) {
			try {
				ImageCodecInfo[] infos = ImageCodecInfo.GetImageEncoders();
				foreach (ImageCodecInfo info in infos) {
					// Encoders are matched by their format GUID against the ImageFormat's; if none
					// matches, the result is null.
					if (info.FormatID == format.Guid) {
						return info;
					}
				}
			} catch {}
			return null;
		}

		public static void Save(Bitmap bm, string name, string format, int quality, int threshold, int dithering) {
			if (bm == null) {
				return;
			}
			// Format names are compared case-insensitively; any name not listed is saved as BMP.
			switch (format.ToUpper()) {
			case "JPG":
			case "JIF":
			case "JPE":
			case "PEG": 
				ImageCodecInfo icf = GetImageCodecInfo(ImageFormat.Jpeg);
				EncoderParameters eps = new EncoderParameters(1);
				// Quality is passed as a long, the type the JPEG encoder expects for
				// Encoder.Quality.
				EncoderParameter ep = new EncoderParameter(Encoder.Quality, (long) quality);
				eps.Param[0] = ep;
				bm.Save(name, icf, eps);
				break;
			case "GIF":
				GIFQuality gq = new GIFQuality(threshold, dithering);
				// The quantized copy is disposed after saving, and bm itself is left unchanged.
				using (Bitmap img = gq.Apply(bm)) {
					img.Save(name, ImageFormat.Gif);
				}
				break;
			case "PNG":
				bm.Save(name, ImageFormat.Png);
				break;
			case "TIF":
			case "IFF":
				bm.Save(name, ImageFormat.Tiff);
				break;
			case "WMF":
				bm.Save(name, ImageFormat.Wmf);
				break;
			default: 
				bm.Save(name, ImageFormat.Bmp);
				break;
			}
		}
	}
}
