namespace Fractals
{
	/// <summary>
	/// Julia set: z = z*z + (RealC, ImgC), starting from the point.
	/// </summary>
	public class Julia : FractalSet
	{
		public Julia( )
		{
			Init( );
		}

		// Starting view: the default constant, centred at 0
		public override void Init( )
		{
			ReadSettings( new FractalSettings( ), 1 );
		}

		protected override double GetIndex( double x, double dx, double y, double dy, ref double size )
		{
			return Escape( x + dx, y + dy, realC, imgC, ref size );
		}
	}
}
