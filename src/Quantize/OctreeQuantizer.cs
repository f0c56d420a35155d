/*
 * Builds a colour octree from the opaque pixels of the image, read as 32-bit ARGB. Each level
 * splits colours by one more bit of red, green and blue. Whenever the leaves outnumber maxColors,
 * the most recently added inner node at the deepest level is merged into one leaf. The leaves'
 * average colours become the palette in depth-first child order, and the transparent entry is
 * appended after them. A second pass writes each pixel's index. Alpha-0 pixels get the transparent
 * index. The others either follow their own path through the tree or, with dithering, are matched
 * to the nearest palette colour after Floyd–Steinberg error is added.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Quantize
{
    /// <summary>
    /// Reduces the opaque pixels of an image to at most maxColors colours with an octree of
    /// maxColorBits levels, and gives pixels of alpha 0 one extra, transparent palette entry
    /// (the last one).
    /// </summary>
    public sealed class OctreeQuantizer
    {
        /// <summary>
        /// Only leaves carry counts and sums: AddColor adds at the node where its walk stops, which
        /// is a leaf, and Reduce folds the children's totals into the parent it turns into a leaf.
        /// </summary>
        private class Node
        {
            public Node[] children = new Node[8];
            public bool leaf;
            public int pixelCount;
            /// <summary>
            /// Channel sums are long so that many pixels of up to 255 each can be added before
            /// averaging.
            /// </summary>
            public long red;
            public long green;
            public long blue;
            /// <summary>
            /// Set by CollectLeaves and read by GetPaletteIndex; it has a meaning only on leaves
            /// once the palette is built.
            /// </summary>
            public int paletteIndex;
        }

        private int maxColors;
        private int maxColorBits;
        private int ditherLevel;

        private Node root;
        /// <summary>
        /// Quantize brings this back within maxColors after every pixel.
        /// </summary>
        private int leafCount;
        // Inner nodes by depth; the deepest ones are merged first
        private List<Node>[] reducible;

        /// <summary>
        /// Neither argument is checked. Indexes are written as bytes, and the transparent entry
        /// follows up to maxColors colours, so all indexes fit only while maxColors is at most 255.
        /// </summary>
        public OctreeQuantizer(int maxColors, int maxColorBits)
        {
            this.maxColors = maxColors;
            this.maxColorBits = maxColorBits;
        }

        /// <summary>
        /// 0 maps each pixel to its own octree colour; 1..8 spreads that share (in eighths) of
        /// each pixel's error to its unvisited neighbours.
        /// </summary>
        public int DitherLevel
        {
            get
            {
                return this.ditherLevel;
            }

            set
            {
                // Values outside 0..8 are clamped, so 12 becomes 8 (the full error) and -1 becomes
                // 0.
                this.ditherLevel = Utility.Clamp(value, 0, 8);
            }
        }

        /// <summary>
        /// Takes bit 7 - level of each channel, most significant bit first, and packs the bits as
        /// red 4, green 2, blue 1. For colour (200, 100, 50), bit 7 reads 1, 0, 0 at level 0,
        /// giving 4, and bit 6 reads 1, 1, 0 at level 1, giving 6.
        /// </summary>
        private int ChildIndex(int red, int green, int blue, int level)
        {
            int bit = 7 - level;
            return (((red >> bit) & 1) << 2) | (((green >> bit) & 1) << 1) | ((blue >> bit) & 1);
        }

        /// <summary>
        /// Walks down until it meets a leaf, creating missing children on the way, and a node
        /// reached at depth maxColorBits becomes a new leaf. New children above that depth are
        /// queued in reducible by depth for Reduce. The pixel is added to the leaf where the walk
        /// stops, which may be one made coarser by an earlier Reduce.
        /// </summary>
        private void AddColor(int red, int green, int blue)
        {
            Node node = this.root;
            for (int level = 0; !node.leaf; level++)
            {
                if (level == this.maxColorBits)
                {
                    node.leaf = true;
                    this.leafCount++;
                    break;
                }

                int i = ChildIndex(red, green, blue, level);
                if (node.children[i] == null)
                {
                    node.children[i] = new Node();
                    if (level + 1 < this.maxColorBits)
                    {
                        this.reducible[level + 1].Add(node.children[i]);
                    }
                }
                node = node.children[i];
            }

            node.pixelCount++;
            node.red += red;
            node.green += green;
            node.blue += blue;
        }

        /// <summary>
        /// Finds the deepest level that still has inner nodes, takes its last-added node and folds
        /// all its children into it. The leaf count falls by the number of children minus one, so a
        /// node with a single child changes nothing and Quantize's loop calls again.
        /// </summary>
        private void Reduce()
        {
            int depth = this.maxColorBits - 1;
            // Depth 0 is not checked; there the root is the last candidate.
            while (depth > 0 && this.reducible[depth].Count == 0)
            {
                depth--;
            }

            List<Node> list = this.reducible[depth];
            Node node = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);

            // The deeper levels are empty, so every child is a leaf
            for (int i = 0; i < 8; i++)
            {
                Node child = node.children[i];
                if (child != null)
                {
                    // The parent's own sums are zero until now, since pixels are only added at
                    // leaves, so afterwards it holds exactly its children's totals.
                    node.pixelCount += child.pixelCount;
                    node.red += child.red;
                    node.green += child.green;
                    node.blue += child.blue;
                    node.children[i] = null;
                    this.leafCount--;
                }
            }
            node.leaf = true;
            this.leafCount++;
        }

        /// <summary>
        /// Palette indexes follow depth-first child order. Each leaf's colour is its truncated
        /// average: a red sum of 500 over 3 pixels gives 166. Every leaf holds at least one pixel,
        /// so the counts divided by are not zero.
        /// </summary>
        private void CollectLeaves(Node node, List<Color> palette)
        {
            if (node.leaf)
            {
                node.paletteIndex = palette.Count;
                palette.Add(Color.FromArgb((int)(node.red / node.pixelCount), (int)(node.green / node.pixelCount), (int)(node.blue / node.pixelCount)));
                return;
            }

            foreach (Node child in node.children)
            {
                if (child != null)
                {
                    CollectLeaves(child, palette);
                }
            }
        }

        /// <summary>
        /// Follows the same bit path as AddColor and stops at the first leaf, which may be a merged
        /// ancestor of the colour's own leaf. A child missing on the path would be null, so only
        /// colours added in the first pass may be looked up.
        /// </summary>
        private int GetPaletteIndex(int red, int green, int blue)
        {
            Node node = this.root;
            for (int level = 0; !node.leaf; level++)
            {
                node = node.children[ChildIndex(red, green, blue, level)];
            }
            return node.paletteIndex;
        }

        /// <summary>
        /// Returns a new 8 bpp indexed image.
        /// </summary>
        public unsafe Bitmap Quantize(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            Rectangle bounds = new Rectangle(0, 0, width, height);

            this.root = new Node();
            this.leafCount = 0;
            // One list per depth 0..maxColorBits; AddColor queues nothing at depth maxColorBits,
            // because nodes there become leaves at once.
            this.reducible = new List<Node>[this.maxColorBits + 1];
            for (int i = 0; i <= this.maxColorBits; i++)
            {
                this.reducible[i] = new List<Node>();
            }
            this.reducible[0].Add(this.root);

            // Format32bppArgb stores each pixel as blue, green, red, alpha bytes, hence p[2] is
            // red and p[0] blue. The source stays locked through the second pass, which reads it
            // again.
            BitmapData src = image.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                byte* p = (byte*)src.Scan0.ToPointer() + y * src.Stride;
                for (int x = 0; x < width; x++, p += 4)
                {
                    // Pixels of alpha 0 add nothing to the tree; partly transparent pixels count
                    // by their colour alone.
                    if (p[3] != 0)
                    {
                        AddColor(p[2], p[1], p[0]);
                        // AddColor adds at most one leaf, and merging goes on until the count is
                        // within maxColors again.
                        while (this.leafCount > this.maxColors)
                        {
                            Reduce();
                        }
                    }
                }
            }

            List<Color> colors = new List<Color>();
            // With no opaque pixel the root has no children and is not a leaf, so nothing is
            // collected and transparent becomes 0.
            if (this.leafCount > 0)
            {
                CollectLeaves(this.root, colors);
            }
            // The transparent index is the number of real colours, and that entry is appended only
            // after the PaletteTable is built, so the nearest-colour search never sees it.
            int transparent = colors.Count;
            PaletteTable table = new PaletteTable(colors.ToArray());
            colors.Add(Color.FromArgb(0, 0, 0, 0));

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            // Bitmap.Palette returns a copy, so the edited entries take effect only when assigned
            // back; entries past the quantized colours are black.
            ColorPalette palette = result.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = i < colors.Count ? colors[i] : Color.Black;
            }
            result.Palette = palette;

            // Errors for this row and the next, three channels a pixel, one pixel of margin each side
            float[] errors = new float[(width + 2) * 3];
            float[] nextErrors = new float[(width + 2) * 3];
            // A dither level of 4 gives a share of 0.5: half of each pixel's error is spread.
            float share = this.ditherLevel / 8f;

            BitmapData dst = result.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            for (int y = 0; y < height; y++)
            {
                byte* p = (byte*)src.Scan0.ToPointer() + y * src.Stride;
                byte* q = (byte*)dst.Scan0.ToPointer() + y * dst.Stride;
                for (int x = 0; x < width; x++, p += 4, q++)
                {
                    if (p[3] == 0)
                    {
                        *q = (byte)transparent;
                        continue;
                    }
                    // Without dithering the pixel's colour is unchanged and lies in the tree, so
                    // its octree leaf gives the index.
                    if (this.ditherLevel == 0)
                    {
                        *q = (byte)GetPaletteIndex(p[2], p[1], p[0]);
                        continue;
                    }

                    // Pixel x uses slot x + 1, so the writes for x - 1 and x + 1 below land in the
                    // margin slots at the row ends.
                    int e = (x + 1) * 3;
                    byte red = Utility.ClampToByte(p[2] + errors[e]);
                    byte green = Utility.ClampToByte(p[1] + errors[e + 1]);
                    byte blue = Utility.ClampToByte(p[0] + errors[e + 2]);
                    // A colour shifted by carried error may lie on no tree path, so the nearest
                    // palette colour is searched instead. The index it returns is both written out
                    // and used into colors.
                    int index = table.FindClosestPaletteIndex(Color.FromArgb(red, green, blue));
                    *q = (byte)index;

                    Color chosen = colors[index];
                    // The error is measured from the clamped colour and scaled by share. With red
                    // 130, a chosen red of 120 and share 0.5, diff is 5. The right neighbour gets
                    // 5 * 7 / 16 = 2.1875 and the pixel below gets 5 * 5 / 16 = 1.5625.
                    float[] diff = new float[] { (red - chosen.R) * share, (green - chosen.G) * share, (blue - chosen.B) * share };
                    for (int c = 0; c < 3; c++)
                    {
                        // Floyd–Steinberg weights: 7/16 goes right on this row, and 3/16, 5/16 and
                        // 1/16 go below-left, below and below-right.
                        errors[e + 3 + c] += diff[c] * 7 / 16;
                        nextErrors[e - 3 + c] += diff[c] * 3 / 16;
                        nextErrors[e + c] += diff[c] * 5 / 16;
                        nextErrors[e + 3 + c] += diff[c] / 16;
                    }
                }

                // The next row's accumulated error becomes current, and the spent array is cleared
                // and reused as the buffer for the row after.
                float[] done = errors;
                errors = nextErrors;
                nextErrors = done;
                System.Array.Clear(nextErrors, 0, nextErrors.Length);
            }
            result.UnlockBits(dst);
            image.UnlockBits(src);

            return result;
        }
    }
}
