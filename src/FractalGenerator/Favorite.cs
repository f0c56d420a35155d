/*
 * Pairs a fractal settings object with a path string; the constructor sets both public fields.
 */
namespace FractalGenerator
{
    public class Favorite
    {
        public Fractals.FractalSettings settings;
        public string path = "";

        public Favorite(Fractals.FractalSettings settings, string path)
        {
            this.settings = settings;
            this.path = path;
        }
    }
}
