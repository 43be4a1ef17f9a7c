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

        public static List<LineModel> GetLineModels(string chars)
        {
            var list = new List<LineModel>()
            {
                chars.Contains("N") ? new LineModel { Name = "NORTHERN", Color = "#0072bc".ToColor() } : null,
                chars.Contains("W") ? new LineModel { Name = "WIRRAL", Color = "#28A74C".ToColor() } : null,
                chars.Contains("C") ? new LineModel { Name = "CITY", Color = "#a62829".ToColor() } : null
            };

            return list.Where(l => l != null).ToList();
        }
    }

    public class LineModelWithStatus : LineModel
    {
        public List<RainbowBoardStatus> Routes { get; set; }
    }
}
