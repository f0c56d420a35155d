namespace ColorSpace
{
	/// <summary>
	/// Hue, saturation and luminance, each stored as given without clamping.
	/// </summary>
	public class HSL
	{
		private double _h;
		private double _s;
		private double _l;

		public HSL()
		{
			_h = 0;
			_s = 0;
			_l = 0;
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

		public double S
		{
			get
			{
				return _s;
			}

			set
			{
				_s = value;
			}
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
	}
}
