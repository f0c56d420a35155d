/*
 * Holds three double components with no range checks, so both the constructor and the setters
 * store any value, negatives included, exactly as given.
 */
namespace ColorSpace
{
	public class LAB
	{
		private double _l;
		private double _a;
		private double _b;

		public LAB()
		{
			_l = 0;
			_a = 0;
			_b = 0;
		}

		public LAB(double l, double a, double b)
		{
			L = l;
			A = a;
			B = b;
		}


		public double L
		{
			get
			{
				return _l;
			}

			set
			{
				_l = value;
			}
		}

		public double A
		{
			get
			{
				return _a;
			}

			set
			{
				_a = value;
			}
		}

		public double B
		{
			get
			{
				return _b;
			}

			set
			{
				_b = value;
			}
		}
	}
}
