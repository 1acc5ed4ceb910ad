// Stand-in for FastReport.Utils.RegisteredObjects (FastReport .NET): the report object types a program adds to the designer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FastReport.Utils
{
    public class ObjectInfo
    {
        public Type Object { get; set; }
        public string Category { get; set; }
        public Bitmap Image { get; set; }
        public string Text { get; set; }
    }

    public static class RegisteredObjects
    {
        private static readonly List<ObjectInfo> Objects = new List<ObjectInfo>();

        public static ObjectInfo FindObject(Type type)
        {
            lock (Objects)
            {
                return Objects.FirstOrDefault(o => o.Object == type);
            }
        }

        public static void Add(Type type, string category, Bitmap image, string text)
        {
            lock (Objects)
            {
                Objects.Add(new ObjectInfo { Object = type, Category = category, Image = image, Text = text });
            }
        }
    }
}
