/*
 * Maps a fixed palette of seven RGB avatar colours to the indices 1 to 7 and back. GetAvatarInt
 * returns 0 for any colour outside the palette. GetAvatarColor returns the first colour for any
 * index outside 1 to 7, including 0. As a result, GetAvatarColor(GetAvatarInt(c)) turns an unknown
 * colour into the first palette colour, while palette colours round-trip unchanged.
 */
using System.Windows.Media;
using System.Windows;
using System.Runtime.CompilerServices;

namespace Tools
{
    public class ColorHandle
    {
        /// <summary>
        /// Holds the same seven colours in index order, so array position plus one equals the
        /// avatar index.
        /// </summary>
        private static Color[] _ArColor;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ColorHandle()
        {
            _ArColor = new Color[]
            {
                Color.FromRgb(77, 169, 235),
                Color.FromRgb(242, 114, 94),
                Color.FromRgb(86, 138, 173),
                Color.FromRgb(247, 181, 94),
                Color.FromRgb(95, 112, 167),
                Color.FromRgb(179, 137, 121),
                Color.FromRgb(23, 194, 149)
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetAvatarInt(Color clColor)
        {
            // Color equality compares alpha as well, and FromRgb sets alpha to 255, so a palette
            // RGB with alpha 128 matches nothing and yields 0.
            if (Color.FromRgb(77, 169, 235) == clColor)
            {
                return 1;
            }
            else if (Color.FromRgb(242, 114, 94) == clColor)
            {
                return 2;
            }
            else if (Color.FromRgb(86, 138, 173) == clColor)
            {
                return 3;
            }
            else if (Color.FromRgb(247, 181, 94) == clColor)
            {
                return 4;
            }
            else if (Color.FromRgb(95, 112, 167) == clColor)
            {
                return 5;
            }
            else if (Color.FromRgb(179, 137, 121) == clColor)
            {
                return 6;
            }
            else if (Color.FromRgb(23, 194, 149) == clColor)
            {
                return 7;
            }
            else
            {
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Color GetAvatarColor(int inIndex)
        {
            switch (inIndex)
            {
                case 1:
                    return Color.FromRgb(77, 169, 235);

                case 2:
                    return Color.FromRgb(242, 114, 94);

                case 3:
                    return Color.FromRgb(86, 138, 173);

                case 4:
                    return Color.FromRgb(247, 181, 94);

                case 5:
                    return Color.FromRgb(95, 112, 167);

                case 6:
                    return Color.FromRgb(179, 137, 121);

                case 7:
                    return Color.FromRgb(23, 194, 149);

                default:
                    // An index of 0, a negative number or 8 and above all fall back to the colour
                    // for index 1.
                    return Color.FromRgb(77, 169, 235);
            }
        }
    }
}
