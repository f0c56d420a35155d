/*
 * Serializable set of fractal view parameters: a name, a constant split into real and imaginary
 * parts, a view center, a scale, an iteration limit, a value H, a color mode and a gradient kept
 * as a string. Every setter stores its value without checks.
 */
using System;

namespace Fractals
{
	[Serializable()]
	public class FractalSettings
	{
		private string _name = "Fractal";
		/// <summary>
		/// Field defaults remain in effect unless overwritten; scale starts at 0.005 and the
		/// iteration limit at 512.
		/// </summary>
		private double _realC = -0.629578;
		private double _imgC = -0.41524;
		private double _realCenter;
		private double _imgCenter;
		private double _scale = 0.005;
        private int _MaxIter = 512;
        private double _h;
        private FractalColorMode _style;
		private string _gradient = "";

		public FractalSettings()
		{
		}

        /// <summary>
        /// Sets only the name, constant, center and scale; iterations, H, style and gradient keep
        /// their field defaults of 512, 0, the enum's zero value and an empty string.
        /// </summary>
        public FractalSettings(string name, double realC, double imgC, double realCenter, double imgCenter, double scale)
        {
            Name = name;
            RealCenter = realCenter;
            ImgCenter = imgCenter;
            RealC = realC;
            ImgC = imgC;
            Scale = scale;
        }

		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		// Instance variabele kan niet gekozen worden want de Serializer neemt dan
		// een niet geboxte variabele
		public int Iterations
		{
			get
			{
				return _MaxIter;
			}

			set
			{
				_MaxIter = value;
			}
		}

		public double Scale
		{
			get
			{
				return _scale;
			}

			set
			{
				_scale = value;
			}
		}

		public double RealCenter
		{
			get
			{
				return _realCenter;
			}

			set
			{
				_realCenter = value;
			}
		}

		public double ImgCenter
		{
			get
			{
				return _imgCenter;
			}

			set
			{
				_imgCenter = value;
			}
		}

		public double RealC
		{
			get 
			{
				return _realC;
			}

			set
			{
				_realC = value;
			}
		}

		public double ImgC
		{
			get
			{
				return _imgC;
			}

			set
			{
				_imgC = value;
			}
		}

		public double H
		{
			get
			{
				return _h;
			}

			set
			{
				_h = value;
			}
		}

		public FractalColorMode Style
		{
			get
			{
				return _style;
			}

			set
			{
				_style = value;
			}
		}

		public string Gradient
		{
			get
			{
				return _gradient;
			}

			set
			{
				_gradient = value;
			}
		}
	}
}
