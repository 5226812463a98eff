/*
 * Serializable watermark settings: the text, its font, color, size, page, opacity, position,
 * rotation and x/y offset.
 */
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    [DataContract]
    public class WatermarkSettings
    {
        [DataMember] public string t; //text
        [DataMember] public string font;
        [DataMember] public string color;
        [DataMember] public int size;
        [DataMember] public int page;
        [DataMember] public float opacity;
        [DataMember] public string position;
        [DataMember] public int rot;
        [DataMember] public int x;
        [DataMember] public int y;

        /// <summary>
        /// Starts with 25-point black Arial Black at 0.6 opacity, centered and unrotated, with page
        /// 0 and zero offsets; the text stays null.
        /// </summary>
        public WatermarkSettings()
        {
            font = "Arial Black";
            size = 25;
            color = "black";
            page = 0;
            opacity = 0.6f;
            position = "center";
            rot = 0;
            x = 0;
            y = 0;
        }
    }
}
