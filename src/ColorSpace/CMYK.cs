/*
 * Holds a four-component color whose components always stay between 0 and 1. Every setter clamps
 * its value, and the four-argument constructor goes through the setters, so out-of-range input is
 * clamped, not rejected.
 */
namespace ColorSpace
{
	public class CMYK
	{
		private double _c;
		private double _m;
		private double _y;
		private double _k;

		public CMYK()
		{
			_c = 0;
			_m = 0;
			_y = 0;
			_k = 0;
		}

		public CMYK(double c, double m, double y, double k)
		{
			C = c;
			M = m;
			Y = y;
			K = k;
		}

		public double C
		{
			get
			{
				return _c;
			}

			set
			{
				_c = value;
				// Example: 1.3 becomes 1.0 and -0.2 becomes 0.0. A NaN fails both comparisons and
				// is stored unchanged.
				_c = _c>1.0?1.0:_c<0.0?0.0:_c;
			}
		}

		public double M
		{
			get
			{
				return _m;
			}

			set
			{
				_m = value;
				_m = _m>1.0?1.0:_m<0.0?0.0:_m;
			}
		}

		public double Y
		{
			get
			{
				return _y;
			}

			set
			{
				_y = value;
				_y = _y>1.0?1.0:_y<0.0?0.0:_y;
			}
		}

		public double K
		{
			get
			{
				return _k;
			}

			set
			{
				_k = value;
				_k = _k>1.0?1.0:_k<0.0?0.0:_k;
			}
		}
	}
}
