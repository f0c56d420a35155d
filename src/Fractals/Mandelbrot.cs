namespace Fractals
{
	/// <summary>
	/// Mandelbrot set: z = z*z + point, starting from 0.
	/// </summary>
	public class Mandelbrot : FractalSet
	{
		public Mandelbrot( )
		{
			Init( );
		}

		// Starting view: the whole set, centred at -0.75
		public override void Init( )
		{
			ReadSettings( new FractalSettings( "Mandelbrot", 0, 0, -0.75, 0, new FractalSettings( ).Scale ), 1 );
		}

		protected override double GetIndex( double x, double dx, double y, double dy, ref double size )
		{
			return Escape( 0, 0, x + dx, y + dy, ref size );
		}
	}
}
