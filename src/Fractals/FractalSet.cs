using System;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Filters;
using ColorSpace;
using FractalGenerator;

namespace Fractals
{
	/// <summary>
	/// IndexMap class
	/// 
	/// To store index and size of points in fractal
	/// in order to avoid re-compute for same points
	/// </summary>
	public class IndexMap
	{
		public int width;
		public int height;
		public double[,] indexMap;
		public double[,] sizeMap;
		
		protected IndexMap( )
		{
		}

		public IndexMap( int width, int height )
		{
			this.width = width;
			this.height = height;
			indexMap = new double[width,height];
			sizeMap = new double[width,height];
		}

		public int Width
		{
			get { return width; }
		}

		public int Height
		{
			get { return height; }
		}

		// Deep copy
		public IndexMap Clone( )
		{
			try
			{
				IndexMap newIM = new IndexMap( width, height );

				for ( int i = 0; i < width; i++)
				{
					for ( int j = 0; j < height; j++)
					{
						newIM.indexMap[i,j] = indexMap[i,j];
						newIM.sizeMap[i,j] = sizeMap[i,j];
					}
				}
				return newIM;
			}
			catch{}
			return null;
		}

		public void Dispose( )
		{
			if ( indexMap != null )
			{
				indexMap = null;
			}
			if ( sizeMap != null )
			{
				sizeMap = null;
			}
		}
	}

	/// <summary>
	/// History class
	/// 
	/// Keep current history
	/// </summary>
	public class History
	{
		public FractalSettings settings;
		public Bitmap bm;
		public IndexMap indexMap;

		public History( )
		{
		}

		public History( Bitmap bm, IndexMap indexMap, FractalSettings settings )
		{
			this.bm = bm;
			this.indexMap = indexMap;
			this.settings = settings;
		}

		public void	Dispose( )
		{
			if ( bm != null )
			{
				bm.Dispose( );
				bm = null;
			}
			if ( settings != null )
			{
				settings = null;
			}
		}
	}


	/// <summary>
	/// FractalSet class - abstract fractal set
	/// </summary>
	public abstract class FractalSet : IDisposable
	{
		// max magnitude
		protected const int maxMagSquared		= 4;
		public const int MAX_HIS				= 100;

		//
		protected int  maxIter					= 512;
		protected int maxColors;
		protected double realC;
		protected double imgC;
		protected int  width;
		protected int  height;

		// color map based on iterations
		public IndexMap indexMap				= null;
		public bool		mapComplete				= false;
		
		protected double realMin				= -2;
		protected double imgMin				= -2;
		//
		protected double realCenter;
		protected double imgCenter;
		protected double deltaReal;
		protected double deltaImg;
		protected double	h;

		// history
		public	History[] history				= new History[MAX_HIS];
		public int hisIndex						= -1;

		public string filename					= "";

		// color mode
		protected FractalColorMode style;

		// gradient to use for coloring algorithms that compute final color along linear path
		// through 3-D color space (e.g. MedianCut and HueWigner)
		public MCGradient linearGradient		= new MCGradient( );

		// map of index to color
		public Color[]	crColors;

		public FractalSet( )
		{
		}

		// Get color value for index
		protected Color GetColorVal( double index, double size )
		{
			// if we're inside the set, return black
			if ( index >= maxIter )
				return Color.Black;

			if ( ( style == FractalColorMode.Hue ) || ( style == FractalColorMode.Hue3D ) )
			{
				HSL hslCurrent = new HSL( );
				// Hue rotates once around the wheel over maxIter iterations, offset by h; with h =
				// 90, index 128 and maxIter 512 the hue is 180 degrees, stored as 0.5.
				double	hval = ( h + ( index * 360.0 / maxIter ) ) % 360.0;

				hslCurrent.H = hval / 360.0;
				hslCurrent.S = 0.9;
				hslCurrent.L = 0.9;

				if ( style == FractalColorMode.Hue3D )
				{
					// Hue3D shading: luminance falls as size shrinks, e.g. size 3.2 gives L = 0.5
					// and size 1.6 gives 0, while a size below 1.6 yields a negative luminance.
					hslCurrent.L = 1.0 - 1.6 / size;
				}
				return ColorSpaceConverter.HSL2RGB( hslCurrent );
			}
			else 
			{
				// linearly interpolate between pre-computed colors (along full 3-D path)
				// to smooth index boundaries
				int		i1		= Math.Max( 0, (int) index );
				// i2 is i1 + 1, kept within the maxIter entries that CreateColorMap allocates
				int		i2		= Math.Min( i1 + 1, maxIter - 1 );
				// The fractional part of the index weights the two neighbouring colors; index
				// 10.25 gives 75% of crColors[10] and 25% of crColors[11].
				double	v2		= index - i1;
				double	v1		= 1.0 - v2;

				int		ir		= (int) ( v1 * crColors[i1].R + v2 * crColors[i2].R );
				int		ig		= (int) ( v1 * crColors[i1].G + v2 * crColors[i2].G );
				int		ib		= (int) ( v1 * crColors[i1].B + v2 * crColors[i2].B );
				Color	color	= Color.FromArgb( ir, ig, ib );

				if ( style == FractalColorMode.Gradient3D )
				{
					// convert color to HSL space, fix luminance, and convert back
					HSL hslCurrent = ColorSpaceConverter.RGB2HSL( color );
					hslCurrent.L = 1.0 - 1.6 / size;
					return ColorSpaceConverter.HSL2RGB( hslCurrent );
				}
				else
				{
					return color;
				}
			}
		}

		// Working area
		public unsafe Bitmap Apply( Bitmap dstImg, int left, int w, bool useIndexMap, bool updateIndexMap )
		{
			width  = dstImg.Width;
			height = dstImg.Height;

			// get minimum points
			realMin = realCenter - ( deltaReal * width / 2 );
			imgMin	 = imgCenter - ( deltaImg  * height / 2 );

			// lock destination bitmap in memory
			BitmapData 	dstData = dstImg.LockBits( 
				new Rectangle( 0, 0, width, height ),
				ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb );

			// Bytes of row padding beyond the 4-byte pixels.
			int dstOffset = dstData.Stride - width * 4;

			double index;
			double size = 0.0;

			try
			{
				// drawing
				byte*  dst = (byte *) dstData.Scan0.ToPointer( );

				// The cached index map is only reused when it is complete; a partially filled map
				// falls through to recomputation.
				if ( ( useIndexMap ) && ( mapComplete ) && ( indexMap != null )  )
				{
					for ( int y = 0; y < height; y++ )
					{
						// Each row's pointer is recomputed from Scan0 and Stride, so the stray
						// dstOffset advance after the loop has no effect on where pixels land.
						dst = (byte *) dstData.Scan0.ToPointer( ) + y * dstData.Stride + left * 4;

						// Only the column strip [left, left + w) is drawn, which lets callers
						// render the image in slices; the strip must lie within both the bitmap
						// and the index map.
						for ( int x = left; x < left + w; x++, dst += 4 )
						{
							index = indexMap.indexMap[x, y];
							size  = indexMap.sizeMap[x, y];

							// get color value for relevant index
							Color color = GetColorVal( index, size );
							//
							dst[3] = byte.MaxValue;
							// red
							dst[2] = color.R;
							// green
							dst[1] = color.G;
							// blue
							dst[0] = color.B;
						}
					}
					dst += dstOffset;
				}
				else		// if useIndexMap==false, recompute and update map
				{
					// The map is marked incomplete here and is only set complete again by
					// UpdateHistory or GetHistory, so a strip render never counts as a full cache.
					mapComplete = false;

					for ( int y = 0; y < height; y++ )
					{
						dst = (byte *) dstData.Scan0.ToPointer( ) + y * dstData.Stride + left * 4;

						for ( int x = left; x < left + w; x++, dst += 4 )
						{
							// get index
							index = GetIndex( realMin, deltaReal * x, imgMin, deltaImg * y, ref size );

							// update index map
							if ( ( useIndexMap ) || ( updateIndexMap ) )
							{
								indexMap.indexMap[x, y] = index;
								indexMap.sizeMap[x, y]  = size;
							}

							// get color value for relevant index
							Color color = GetColorVal( index, size );
							//
							dst[3] = byte.MaxValue;
							// red
							dst[2] = color.R;
							// green
							dst[1] = color.G;
							// blue
							dst[0] = color.B;
						}
						dst += dstOffset;
					}
				}
			}
			catch{}

			// unlock destination image
			dstImg.UnlockBits( dstData );

			return dstImg;
		}

		public virtual void Init( )
		{
		}

		protected virtual double GetIndex( double x, double dx, double y, double dy, ref double size )
		{
			size = 1.0;
			return 0;
		}

		// Iterates z = z*z + c from z; returns maxIter for a point that never escapes, else the
		// smooth escape count, with size the magnitude of z at escape (above 2, as the 3D modes need)
		protected double Escape( double zr, double zi, double cr, double ci, ref double size )
		{
			for ( int n = 0; n < maxIter; n++ )
			{
				double zr2 = zr * zr;
				double zi2 = zi * zi;

				if ( zr2 + zi2 > maxMagSquared )
				{
					size = Math.Sqrt( zr2 + zi2 );
					return Math.Max( 0, n + 1 - Math.Log( Math.Log( size ) ) / Math.Log( 2 ) );
				}
				zi = 2 * zr * zi + ci;
				zr = zr2 - zi2 + cr;
			}
			size = 2.0;
			return maxIter;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void		Dispose( )
		{
			Dispose( true ); // Cleanup managed and unmanaged code
			GC.SuppressFinalize( this );
		}
        
		protected virtual void Dispose( bool disposing )
		{
			
		}

		public Bitmap	Back( int count )
		{
			// count 0 reloads the current entry, a negative count steps back one and a positive
			// count steps forward one, regardless of magnitude.
			Bitmap bm = null;

			if ( count == 0 )
			{
				bm = GetHistory( );
			}
			else if ( ( count < 0 ) && ( hisIndex > 0 ) )
			{
				hisIndex--;
				bm = GetHistory( );
			}
			else if ( ( count > 0 ) && ( hisIndex < MAX_HIS - 1 ) )
			{
				hisIndex++;
				bm = GetHistory( );
			}

			// An empty forward slot falls back to entry 0; if that is empty too, hisIndex becomes
			// -1 to mark no history.
			if ( bm == null )
			{
				// Get the oldest item at least
				hisIndex = 0;
				bm = GetHistory( );
			}
			if ( bm == null )
			{
				hisIndex = -1;
			}
			return bm;
		}

		public Bitmap	GetHistory( )
		{
			try
			{
				ReadSettings( history[hisIndex].settings, 0 );
				// The stored map is cloned so later renders into indexMap cannot alter the history
				// entry.
				indexMap		= history[hisIndex].indexMap.Clone( );
				mapComplete	= true;
				return history[hisIndex].bm;
			}
			catch{}

			return null;
		}

		public Bitmap	GetHistory( int index )
		{
			try
			{
				if ( ( index >= 0 ) && ( index < history.Length ) && ( history[index] != null ) )
				{
					hisIndex = index;
					return GetHistory( );
				}
			}
			catch{}
			return null;
		}

		// Update History
		//
		public void UpdateHistory( Bitmap bm )
		{
			if ( bm == null )
			{
				return;
			}
			try
			{
				// shift
				hisIndex++;

				// shift from tail ( nothing to redo ) > not for print screen !!!
				if ( hisIndex == MAX_HIS )
				{
					hisIndex = MAX_HIS - 1;
					// Settings
					if ( history[0] != null )
					{
						history[0].Dispose( );
						history[0] = null;
					}
					for ( int i=1; i<MAX_HIS; i++ )
					{
						history[i-1] = history[i];
					}
				}
				else	// free redo
				{
					// Adding a step discards every redo entry from the new position onward.
					for ( int i=hisIndex; i<MAX_HIS; i++ )
					{
						// Free bitmaps
						if ( history[i] != null )
						{
							history[i].Dispose( );
							history[i] = null;
						}
					}
				}
				mapComplete = true;
				// Add new bitmap
				history[hisIndex] = new History( (Bitmap) bm.Clone(), indexMap.Clone( ), CreateSettings( "Fractal" + hisIndex.ToString( ) ) );
			}
			catch{}
		}

		public void Select( int X, int Y )
		{
			// Integer division: an odd width of 801 gives a center of 400, not 400.5.
			double cx = width / 2;
			double cy = height / 2;

			// center zoom at point i,j
			realCenter += ( X - cx ) * deltaReal;
			imgCenter  += ( Y - cy ) * deltaImg;
		}

		public void ZoomIn( )
		{
			deltaReal /= 2;
			deltaImg  /= 2;

			// update minimum points
			realMin = realCenter - ( ( width  / 2 ) * deltaReal );
			imgMin   = imgCenter -  ( ( height / 2 ) * deltaImg );
		}

		public void ZoomOut( )
		{
			deltaReal *= 2;
			deltaImg  *= 2;

			// update minumum points
			realMin = realCenter - ( ( width  / 2 ) * deltaReal );
			imgMin   = imgCenter -  ( ( height / 2 ) * deltaImg );
		}


		// make zoom to specified rectangle
		public void Zoom( int X1, int Y1, int X2, int Y2 )
		{
			// current rectangle
			double xmin = realCenter - ( width / 2 ) * deltaReal;
			double xmax = realCenter + ( width / 2 ) * deltaReal;
			double ymin = imgCenter - ( height / 2 ) * deltaImg;
			double ymax = imgCenter + ( height / 2 ) * deltaImg;

			// selected rectangle
			double		xOrg = xmin;
			double		yOrg = ymin;

			xmin = xOrg + X1 * deltaReal;
			xmax = xOrg + X2 * deltaReal;
			ymin = yOrg + Y1 * deltaImg;
			ymax = yOrg + Y2 * deltaImg;

			// A zero-width or zero-height selection would give a zero scale, so it is ignored.
			if ( ( xmin == xmax ) || ( ymin == ymax ) )
				return;

			// update image center
			realCenter = ( xmin + xmax ) / 2;
			imgCenter = ( ymin + ymax ) / 2;

			// adjust scale
			deltaReal = ( xmax - xmin ) / width;
			deltaImg  = ( ymax - ymin ) / height;

			// select maximal scale for image zoom
			// If not, we lose accuracy
			if ( deltaReal > deltaImg )
			{
				deltaImg = deltaReal;
			}
			else
			{
				deltaReal = deltaImg;
			}
		}



		// Colors
		public void CreateColorMap( )
		{
			// create color map based on number of iterations
			crColors = new Color[maxIter];

			// create image with color gradient
			Bitmap	bmColorMap = MyImage.NewImage( maxIter, 1, Settings.DEFAULT_RESOLUTION, Settings.DEFAULT_RESOLUTION );

			// apply linear gradient to image
			Graphics cimg = Graphics.FromImage( bmColorMap );
			linearGradient.Draw( cimg, new RectangleF( 0, 0, maxIter, 1 ) );
			cimg.Dispose( );
			cimg = null;

			// get colors from this image
			for ( int i = 0; i < maxIter; i++ )
			{
				crColors[i]	= bmColorMap.GetPixel( i, 0 );
			}

			// dispose bitmap
			bmColorMap.Dispose( );
			bmColorMap = null;
		}

		public int Iterations
		{
			get { return maxIter;  }
			set 
			{
				int		prevMax = maxIter;

				maxIter = value;
			
				// The color table is rebuilt only when its size must change or it does not exist
				// yet.
				if ( ( crColors == null ) || ( maxIter != prevMax ) )
					CreateColorMap( );
			}
		}

		public double	Scale
		{
			get { return deltaReal; }
			set 
			{
				deltaReal = value;
				deltaImg  = value;
			}
		}

		public double	RealCenter
		{
			get { return realCenter; }
			set { realCenter = value; }
		}

		public double	ImgCenter
		{
			get { return imgCenter; }
			set { imgCenter = value; }
		}

		public double	RealC
		{
			get { return realC; }
			set { realC = value; }
		}

		public double	ImgC
		{
			get { return imgC; }
			set { imgC = value; }
		}

		public double	H
		{
			get { return h; }
			set { h = value; }
		}

		public FractalColorMode	Style
		{
			get { return style; }
			set { style = value; }
		}

		// Create  Settings
		public FractalSettings CreateSettings( string name )
		{
			FractalSettings	settings	= new FractalSettings( );

			settings.Name       = name;
			settings.RealC      = realC;
			settings.ImgC       = imgC;
			settings.Iterations = Iterations;
			settings.RealCenter = realCenter;
			settings.ImgCenter  = imgCenter;
			settings.Scale      = Scale;
			settings.H          = H;
			settings.Style      = Style;

			settings.Gradient   = linearGradient.Save( );

			return settings;
		}

		// Get Settings
		public static FractalSettings GetSettings( string pathname )
		{
			// read settings from file
			try
			{
				XmlSerializer serializer = new XmlSerializer( typeof( FractalSettings ) );
				// The reader is closed whether or not deserialization throws; the catch returns null.
				using ( TextReader reader = new StreamReader( pathname ) )
				{
					// Read doc & close file
					return (FractalSettings) serializer.Deserialize( reader );
				}
			}
			catch{}
			return null;
		}

		// Read Gradient
		public void	ReadGradient( string gradient )
		{
			try
			{
				linearGradient.Open( gradient );
				CreateColorMap( );
			}
			catch{}
		}


		// Read Settings < Polymorph
		public void ReadSettings( FractalSettings settings, int mode )
		{
			try
			{
				// mode 2 loads only style and gradient, mode 1 only geometry and parameters, and
				// mode 0 everything.
				if ( mode == 2 )
				{
					Style = settings.Style;

					linearGradient.Open( settings.Gradient );
					CreateColorMap( );
				}
				else
				{
					realC       = settings.RealC;
					imgC        = settings.ImgC;
					Iterations  = settings.Iterations;

					realCenter  = settings.RealCenter;
					imgCenter   = settings.ImgCenter;
					Scale       = settings.Scale;
					H           = settings.H;

					if ( mode == 0 )
					{
						Style = settings.Style;
						linearGradient.Open( settings.Gradient );
						CreateColorMap( );
					}
				}
			}
			catch{}
		}

		// Read settings from file
		public void ReadSettings( string pathname )
		{
			try
			{
				// read settings from file
				FractalSettings settings = GetSettings( pathname );

				if ( settings != null )
				{
					ReadSettings( settings, 0 );
				}
			}
			catch
			{
				Init( );
			}
		}

		// Save Settings
		public void		SaveSettings( string pathname )
		{
			// The file path doubles as the settings name.
			SaveSettings( pathname, pathname );
		}

		public void		SaveSettings( string pathname, string name )
		{
			FractalSettings settings = CreateSettings( name );

			XmlSerializer serializer	= new XmlSerializer( typeof( FractalSettings ) );
			// The file is closed even when serializing throws
			using ( TextWriter textWriter = new StreamWriter( pathname ) )
			{
				// Write Document
				serializer.Serialize( textWriter, settings );
			}
		}
	}
}
