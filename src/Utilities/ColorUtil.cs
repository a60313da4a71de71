/*
 * Colors residues along an evenly stepped gradient from FirstColor toward LastColor and keeps the
 * colored list in a static field. It also holds a fixed table of colors keyed by clustering bucket
 * size.
 */
using System.Collections.Generic;
using System.Linq;
using DrameNex.Models;
using Xamarin.Forms;

namespace DrameNex.Utilities
{
    class ColorUtil
    {
        public static List<SelectableResidue> residuesWithColors;
        public static Color FirstColor = Color.FromRgb(221, 117, 21);

        public static Color LastColor = Color.FromRgb(135, 38, 135);

        public static Dictionary<int, Color> ClusteringBucketColors = new Dictionary<int, Color>()
        {
            { 10, Color.FromHex("#DB7314") },
            { 50, Color.FromHex("#C9612E") },
            { 100, Color.FromHex("#B55247") },
            { 200, Color.FromHex("#A34061") },
            { 1000, Color.FromHex("#8A2980") }
        };

        public static void AtributeResidueColors(ICollection<SelectableResidue> residues)
        {
            var colors = CalculateColorsBetween(residues.Count);

            // Colors are handed out in the collection's enumeration order, with the first element
            // getting FirstColor.
            for (int i = 0; i < residues.Count; i++)
                residues.ElementAt(i).ItemColor = colors.ElementAt(i);

            residuesWithColors = residues.ToList();
        }

        private static List<Color> CalculateColorsBetween(int colorsCount)
        {
            // Color channels here are doubles from 0 to 1, so each step is a fraction. With zero
            // residues, the loop below never runs and the result is empty.
            var redDifference = (FirstColor.R - LastColor.R) / colorsCount;
            var greenDifference = (FirstColor.G - LastColor.G) / colorsCount;
            var blueDifference = (FirstColor.B - LastColor.B) / colorsCount;
            var colors = new List<Color>();

            for (int i = 0; i < colorsCount; i++)
            {
                // The last color stops one step short of LastColor. For example, with 2 residues
                // the colors are FirstColor and the midpoint between the two ends.
                colors.Add(new Color((FirstColor.R - redDifference * i), (FirstColor.G - greenDifference * i), (FirstColor.B - blueDifference * i)));
            }

            return colors;
        }
    }
}
