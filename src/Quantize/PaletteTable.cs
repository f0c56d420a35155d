/*
 * Holds a private copy of a color palette and maps any color to the index of its nearest entry by
 * squared RGB distance.
 */
namespace Quantize
{
    public sealed class PaletteTable
    {

        private System.Drawing.Color[] palette;

        public System.Drawing.Color this[int index]
        {
            get
            {
                return this.palette[index];
            }

            set
            {
                this.palette[index] = value;
            }
        }

        /// <summary>
        /// Alpha is ignored. The maximum is 3*255² = 195075, which fits in an int.
        /// </summary>
        private int GetDistanceSquared(System.Drawing.Color a, System.Drawing.Color b)
        {
            int dist = 0;
            int val;

            val = a.B - b.B;
            dist += val * val;

            val = a.G - b.G;
            dist += val * val;

            val = a.R - b.R;
            dist += val * val;

            return dist;
        }

        public int FindClosestPaletteIndex(System.Drawing.Color pixel)
        {
            int leastDistance = int.MaxValue;
            int leastIndex = 0;

            for (int i = 0; i < this.palette.Length; ++i)
            {
                int dist = GetDistanceSquared(this.palette[i], pixel);

                // The strict comparison keeps the earliest index on ties. An empty palette returns
                // 0.
                if (dist < leastDistance)
                {
                    leastDistance = dist;
                    leastIndex = i;
                }
            }

            return leastIndex;
        }

        public PaletteTable(System.Drawing.Color[] palette)
        {
            // Color is a value type, so the cloned array is independent of the caller's array, and
            // later changes to either do not affect the other.
            this.palette = (System.Drawing.Color[])palette.Clone();
        }
    }
}
