// Stand-in for the CAD host: its command line prompts and jigs, answered by typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        None,
        Cancel,
        Error,
        Keyword
    }

    public enum SamplerStatus
    {
        OK,
        NoChange
    }

    public enum CursorType
    {
        RubberBand
    }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 1,
        Accept3dCoordinates = 2,
        UseBasePointElevation = 4
    }

    public class PromptResult(PromptStatus status)
    {
        public PromptStatus Status { get; } = status;
    }

    public class PromptPointResult(PromptStatus status, Point3d value = default) : PromptResult(status)
    {
        public Point3d Value { get; } = value;
    }

    public class PromptDoubleResult(PromptStatus status, double value = 0) : PromptResult(status)
    {
        public double Value { get; } = value;
    }

    public class PromptSelectionResult(PromptStatus status, SelectionSet value) : PromptResult(status)
    {
        public SelectionSet Value { get; } = value;
    }

    public class SelectionSet(ObjectId[] ids)
    {
        public ObjectId[] GetObjectIds() => ids;
    }

    public class SelectionFilter(TypedValue[] values)
    {
        internal TypedValue[] Values { get; } = values;
    }

    public class KeywordCollection : List<string>
    {
        public string Default { get; set; }
    }

    public class PromptOptions(string message)
    {
        internal string Message { get; } = message;
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
    }

    public class PromptPointOptions(string message) : PromptOptions(message);

    public class PromptDoubleOptions(string message) : PromptOptions(message)
    {
        public double DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
    }

    public class JigPromptOptions(string message) : PromptOptions(message)
    {
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public CursorType Cursor { get; set; }
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPromptDistanceOptions(string message) : JigPromptOptions(message);

    public class JigPromptPointOptions(string message) : JigPromptOptions(message);

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
    }

    public abstract class EntityJig(Entity entity) : Jig
    {
        protected internal abstract bool Update();
    }

    public abstract class DrawJig : Jig
    {
        protected internal abstract bool WorldDraw(WorldDraw draw);
    }

    /// <summary>Each typed line is one sample of the cursor.</summary>
    public class JigPrompts(Editor editor)
    {
        internal PromptStatus Status { get; private set; }

        public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions options)
        {
            PromptDoubleResult result = editor.Ask(options, text =>
                Editor.ParseNumber(text) is double distance ? new PromptDoubleResult(PromptStatus.OK, distance)
                : Editor.ParsePoint(text) is Point3d point ? new PromptDoubleResult(PromptStatus.OK, options.BasePoint.GetVectorTo(point).Length)
                : null, new PromptDoubleResult(PromptStatus.Cancel));
            Status = result.Status;
            return result;
        }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            // A keyword reply gives only the Keyword status, with no string naming which keyword
            // was picked, unlike AutoCAD's StringResult.
            PromptPointResult result = editor.Ask(options, text =>
                text.Length == 0 ? new PromptPointResult(options.Keywords.Default != null ? PromptStatus.Keyword : PromptStatus.None)
                : Editor.ParsePoint(text) is Point3d point ? new PromptPointResult(PromptStatus.OK, point)
                : options.Keywords.Any(keyword => keyword.StartsWith(text, StringComparison.OrdinalIgnoreCase)) ? new PromptPointResult(PromptStatus.Keyword)
                : null, new PromptPointResult(PromptStatus.Cancel));
            Status = result.Status;
            return result;
        }
    }

    public class Editor(Database database, TextReader input, TextWriter output)
    {
        private ViewTableRecord view = new ViewTableRecord { ViewDirection = Vector3d.ZAxis };

        /// <summary>
        /// This is always the identity, whereas AutoCAD returns the current UCS.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        public void WriteMessage(string message) => output.Write(message);

        public ViewTableRecord GetCurrentView() => view.Copy();

        public void SetCurrentView(ViewTableRecord value) => view = value.Copy();

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            // Only typed X,Y or X,Y,Z coordinates are taken; keywords and relative input are
            // refused and asked for again, where AutoCAD would accept them.
            return Ask(options, text => ParsePoint(text) is Point3d point ? new PromptPointResult(PromptStatus.OK, point) : null, new PromptPointResult(PromptStatus.Cancel));
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            return Ask(options, text =>
                text.Length == 0 && options.UseDefaultValue ? new PromptDoubleResult(PromptStatus.OK, options.DefaultValue)
                : text.Length == 0 && options.AllowNone ? new PromptDoubleResult(PromptStatus.None)
                : ParseNumber(text) is double value && (value != 0 || options.AllowZero) && (value >= 0 || options.AllowNegative) ? new PromptDoubleResult(PromptStatus.OK, value)
                : null, new PromptDoubleResult(PromptStatus.Cancel));
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d corner1, Point3d corner2, SelectionFilter filter)
        {
            // Only the 0 codes of the filter are read, and they are matched against upper-cased
            // class names; operators and other codes are ignored, whereas AutoCAD applies the
            // whole filter.
            string[] names = filter.Values.Where(value => value.TypeCode == (int)DxfCode.Start).SelectMany(value => ((string)value.Value).Split(',')).ToArray();
            Extents3d window = new Extents3d(corner1, corner1).With(corner2);
            // An entity is picked when its bounding box meets the window, so a circle whose curve
            // misses the window can still be selected, unlike AutoCAD, which tests the geometry
            // itself.
            ObjectId[] ids = database.ModelSpace.Entities
                .Where(entity => names.Contains(entity.GetType().Name.ToUpperInvariant()) && entity.GeometricExtents.Overlaps(window))
                .Select(entity => entity.ObjectId).ToArray();
            return new PromptSelectionResult(ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error, new SelectionSet(ids));
        }

        public PromptResult Drag(Jig jig)
        {
            JigPrompts prompts = new JigPrompts(this);
            SamplerStatus sampled;
            do
            {
                sampled = jig.Sampler(prompts);
                if (prompts.Status != PromptStatus.OK)
                {
                    return new PromptResult(prompts.Status);
                }
            } while (sampled == SamplerStatus.NoChange);

            // Update or WorldDraw runs once, after the first sample that is not NoChange, and its
            // return is ignored, while AutoCAD redraws the jig at each cursor move.
            if (jig is EntityJig entityJig)
            {
                entityJig.Update();
            }
            else
            {
                ((DrawJig)jig).WorldDraw(new WorldDraw());
            }
            return new PromptResult(PromptStatus.OK);
        }

        /// <summary>Asks until answer accepts the typed line; the end of the input is the user's Esc.</summary>
        internal T Ask<T>(PromptOptions options, Func<string, T> answer, T cancel) where T : PromptResult
        {
            string keywords = options.AppendKeywordsToMessage ? $"[{string.Join("/", options.Keywords)}] " : "";
            while (true)
            {
                output.Write(options.Message + keywords);
                string line = input.ReadLine();
                output.WriteLine(line ?? "*Cancel*");
                T result = line == null ? cancel : answer(line.Trim());
                if (result != null)
                {
                    return result;
                }
                output.WriteLine("Invalid input, try again.");
            }
        }

        internal static double? ParseNumber(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : null;
        }

        internal static Point3d? ParsePoint(string text)
        {
            double?[] values = text.Split(',').Select(ParseNumber).ToArray();
            if (values.Length < 2 || values.Length > 3 || values.Contains(null))
            {
                return null;
            }
            return new Point3d(values[0].Value, values[1].Value, values.Length == 3 ? values[2].Value : 0);
        }
    }
}
