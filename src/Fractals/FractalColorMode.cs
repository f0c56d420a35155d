namespace Fractals
{
	/// <summary>
	/// The colouring rules that FractalSet.GetColorVal tells apart.
	/// </summary>
	public enum FractalColorMode
	{
		Hue,
		Hue3D,
		Gradient,
		Gradient3D
	}
}
