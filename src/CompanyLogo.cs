/*
 * Turns a logo SVG stream into a frozen WPF DrawingImage by walking the XML tree recursively. Each
 * g element becomes a nested DrawingGroup. Each path becomes a GeometryDrawing wrapped in its own
 * group, so its translate applies to it alone. Titles and non-element nodes are skipped, and any
 * other element throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;

namespace Launchpad
{
    static class CompanyLogo
    {
        public static ImageSource Load(Stream svg)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(svg);
            DrawingImage image = new DrawingImage(Read(xml.DocumentElement));
            // A frozen Freezable is read-only and can be shared across threads.
            image.Freeze();
            return image;
        }

        // soltato 로고 SVG는 그룹, 경로, 이동만 써요.  그림 부품을 직접 읽으면 외부 그림 묶음을 부르지 않아요.
        static DrawingGroup Read(XmlElement element)
        {
            DrawingGroup group = new DrawingGroup();
            group.Transform = Move(element);
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null || child.LocalName == "title") {continue;}
                if (child.LocalName == "g") {group.Children.Add(Read(child));}
                else if (child.LocalName == "path") {
                    // In the WPF path mini-language F0 means EvenOdd and F1 means Nonzero. Any
                    // fill-rule other than "evenodd", including none, therefore gets Nonzero.
                    string rule = child.GetAttribute("fill-rule") == "evenodd" ? "F0 " : "F1 ";
                    GeometryDrawing shape = new GeometryDrawing(Fill(child), null, Geometry.Parse(rule + child.GetAttribute("d")));
                    DrawingGroup part = new DrawingGroup(); part.Transform = Move(child);
                    part.Children.Add(shape);
                    group.Children.Add(part);
                }
                else {throw new NotSupportedException("로고에서 읽지 못하는 도형: " + child.LocalName);}
            }
            return group;
        }

        static Brush Fill(XmlElement element)
        {
            // ColorConverter accepts both named colours and hex forms such as "#1A2B3C".
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(element.GetAttribute("fill")));
        }

        static Transform Move(XmlElement element)
        {
            string value = element.GetAttribute("transform");
            if (value.Length == 0) {return Transform.Identity;}
            // Only a two-number translate is read. For example, "translate(10, -4.5)" gives X 10
            // and Y -4.5, while "translate(10)" or "scale(2)" throws. InvariantCulture keeps '.'
            // as the decimal mark under any locale.
            Match match = Regex.Match(value, @"^translate\(\s*(-?[\d.]+)[\s,]+(-?[\d.]+)\s*\)$");
            if (!match.Success) {throw new NotSupportedException("로고에서 읽지 못하는 변환: " + value);}
            return new TranslateTransform(
                double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
        }
    }
}
