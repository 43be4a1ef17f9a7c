/*
 * Turns a string of line letters into named, colored line models; LineModelWithStatus adds the
 * route statuses for a line.
 */
using WeltaTix.Helpers;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace WeltaTix.Models
{
    public class LineModel
    {
        public string Name { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// Each letter is checked with a case-sensitive Contains, so the order and repeats in chars
        /// do not matter, and the output order is fixed. For example, "CN" gives NORTHERN, then
        /// CITY.
        /// </summary>
        public static List<LineModel> GetLineModels(string chars)
        {
            var list = new List<LineModel>()
            {
                chars.Contains("N") ? new LineModel { Name = "NORTHERN", Color = ColorConstants.LineColor.NORTHERN.ToColor() } : null,
                chars.Contains("W") ? new LineModel { Name = "WIRRAL", Color = ColorConstants.LineColor.WIRRAL.ToColor() } : null,
                chars.Contains("C") ? new LineModel { Name = "CITY", Color = ColorConstants.LineColor.CITY.ToColor() } : null
            };

            // Lines whose letter is absent become null placeholders, and they are dropped here; an
            // empty string yields an empty list.
            return list.Where(l => l != null).ToList();
        }
    }

    public class LineModelWithStatus : LineModel
    {
        public List<RainbowBoardStatus> Routes { get; set; }
    }
}
