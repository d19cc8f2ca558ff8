// Stand-in for the host library's tools: property names taken from lambdas, and rectangle and size helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;

namespace Mars.Common.Tools
{
    public class PropertyNames<T>
    {
        private readonly List<string> names = new List<string>();

        public PropertyNames<T> Property(Expression<Func<T, object>> property)
        {
            // Value-type properties arrive wrapped in a conversion to object.
            var body = property.Body as UnaryExpression;
            names.Add(((MemberExpression)(body != null ? body.Operand : property.Body)).Member.Name);
            return this;
        }

        public IEnumerable<string> GetNames()
        {
            return names;
        }
    }

    public static class DrawingUtils
    {
        public static RectangleF Zoom(RectangleF rect, float ratio)
        {
            var width = rect.Width * ratio;
            var height = rect.Height * ratio;
            return new RectangleF(rect.X + (rect.Width - width) / 2, rect.Y + (rect.Height - height) / 2, width, height);
        }

        public static bool FillsIn(this Size size, Size bounds)
        {
            return size.Width <= bounds.Width && size.Height <= bounds.Height;
        }
    }
}
