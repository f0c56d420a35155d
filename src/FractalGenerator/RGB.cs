/*
 * Holds one color as four public 8-bit channels; the B, G, R, A constants number the channels 0 to
 * 3 in blue-first order, and the empty constructor leaves every channel 0.
 */
namespace FractalGenerator
{
    public class RGB
    {
        public const short B = 0;
        public const short G = 1;
        public const short R = 2;
        public const short A = 3;
        
        public byte Alpha;
        public byte Red;
        public byte Green;
        public byte Blue;

        public RGB()
        {
        }
        public RGB (byte alpha, byte red, byte green, byte blue)
        {
            Alpha=alpha;
            Red=red;
            Green=green;
            Blue=blue;
        }
    }    
}
