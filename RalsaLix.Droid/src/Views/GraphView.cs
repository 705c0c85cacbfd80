/*
 * Setting ChannelScan parses the scan's newline-separated Readings text into MeterData points and
 * requests a redraw. OnDraw spreads the points evenly across the width and sets each point's
 * height from its first reading's level. It joins each point to the one before it and labels each
 * with its channel and value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// The meter control's graph: a point per channel of the scan, at its first reading's level.
    /// </summary>
    public class GraphView : View
    {
        private ChannelScan _channelScan;

        public GraphView(Context context) : base(context)
        {
        }

        public IList<MeterData> Points { get; private set; } = new List<MeterData>();

        public ChannelScan ChannelScan
        {
            get { return _channelScan; }
            set
            {
                _channelScan = value;
                // A null scan or null readings give no points; blank lines are skipped, and so are
                // lines for which MeterData.Parse returns null, so "a\n\nb" yields at most two
                // points.
                Points = (value?.Readings ?? "").Split('\n').Where(x => x != "").Select(MeterData.Parse).Where(x => x != null).ToList();
                Invalidate();
            }
        }

        private static float Level(MeterData data)
        {
            float level;
            // A value that fails to parse is drawn at level 0; InvariantCulture keeps the dot as
            // the decimal mark whatever the phone's locale.
            return float.TryParse(data.Readings[0].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out level) ? level : 0;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            var paint = new Paint { Color = new Color(59, 140, 212), StrokeWidth = 4, TextSize = 24 };
            // Levels from -20 to 60 dBmV fill the height; channels share the width.
            float x(int i) => canvas.Width * (i + 0.5f) / Points.Count;
            // On a 300-pixel height, level 20 gives 300 × (1 − 40/80) = 150, midway; levels
            // outside the range land off the canvas.
            float y(MeterData data) => canvas.Height * (1 - (Level(data) + 20) / 80);
            for (var i = 0; i < Points.Count; i++)
            {
                // Each line runs from the previous point to this one, so n points draw n − 1
                // segments.
                if (i > 0)
                    canvas.DrawLine(x(i - 1), y(Points[i - 1]), x(i), y(Points[i]), paint);
                // Every point needs at least one reading, since Readings[0] is read; the label
                // sits at the point itself, for example "CH5 12.3".
                canvas.DrawText("CH" + Points[i].ChannelNumber + " " + Points[i].Readings[0].Value, x(i), y(Points[i]), paint);
            }
        }
    }
}
