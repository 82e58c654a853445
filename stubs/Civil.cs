// A stand-in for AutoCAD Civil 3D's .NET API, Civil 3D's part: pipe networks read from a drawing in the stand-in's
// text format (see README), with the pipes' geometry and the shortest path through a network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument => new CivilDocument(Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        private readonly Database database;
        internal CivilDocument(Database database) { this.database = database; }

        public ObjectIdCollection GetPipeNetworkIds()
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            ids.AddRange(database.Networks.Select(network => new ObjectId(network)));
            return ids;
        }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public abstract class Part : Entity
    {
        /// <summary>
        /// The name can be set only from inside this stub, unlike Civil 3D, where Name has a public
        /// setter.
        /// </summary>
        public string Name { get; internal set; }
        internal Network Network;
    }

    public class Structure : Part
    {
        internal Point3d Position;
    }

    public class Pipe : Part
    {
        internal readonly Structure StartStructure, EndStructure;
        private readonly double sweep;      // the arc's angle, counter-clockwise positive; 0 for a straight pipe
        private readonly Point3d centre;
        private readonly double planLength;

        internal Pipe(Structure start, Structure end, double startZ, double endZ, double radius)
        {
            StartStructure = start;
            EndStructure = end;
            StartPoint = new Point3d(start.Position.X, start.Position.Y, startZ);
            EndPoint = new Point3d(end.Position.X, end.Position.Y, endZ);
            Radius = Math.Abs(radius);
            double dx = EndPoint.X - StartPoint.X, dy = EndPoint.Y - StartPoint.Y;
            double chord = planLength = Math.Sqrt(dx * dx + dy * dy);
            if (radius == 0) return;

            // the minor arc of that radius, its centre left of the chord when it turns left
            sweep = Math.Sign(radius) * 2 * Math.Asin(chord / 2 / Radius);
            planLength = Radius * Math.Abs(sweep);
            double offset = Math.Sign(radius) * Math.Sqrt(Radius * Radius - chord * chord / 4) / chord;
            centre = new Point3d((StartPoint.X + EndPoint.X) / 2 - dy * offset, (StartPoint.Y + EndPoint.Y) / 2 + dx * offset, 0);
        }

        public double Radius { get; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public double InnerHeight { get; internal set; }
        public double OuterHeight { get; internal set; }
        public double StartParam => 0;
        public double EndParam => 1;

        public double Length3DCenterToCenter => Math.Sqrt(planLength * planLength + Math.Pow(EndPoint.Z - StartPoint.Z, 2));

        public Point3d GetPointAtParam(double param)
        {
            double z = StartPoint.Z + (EndPoint.Z - StartPoint.Z) * param;
            if (sweep == 0)
                return new Point3d(StartPoint.X + (EndPoint.X - StartPoint.X) * param, StartPoint.Y + (EndPoint.Y - StartPoint.Y) * param, z);
            double angle = Math.Atan2(StartPoint.Y - centre.Y, StartPoint.X - centre.X) + sweep * param;
            return new Point3d(centre.X + Radius * Math.Cos(angle), centre.Y + Radius * Math.Sin(angle), z);
        }
    }

    public class Network : DBObject
    {
        /// <summary>
        /// The name is set only when the drawing is read, unlike Civil 3D, where a network's Name
        /// can also be set.
        /// </summary>
        public string Name { get; private set; }
        internal readonly List<Part> Parts = new List<Part>();

        public ObjectIdCollection GetPipeIds()
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            ids.AddRange(Parts.OfType<Pipe>().Select(pipe => new ObjectId(pipe)));
            return ids;
        }

        // The parts from the start part along the shortest path by pipe length, the end part left out.
        public static ObjectIdCollection FindShortestNetworkPath(ObjectId startPartId, ObjectId endPartId, ref double pathLength)
        {
            Part start = (Part)startPartId.Object, end = (Part)endPartId.Object;
            Dictionary<Part, double> length = new Dictionary<Part, double> { { start, Length(start) } };
            Dictionary<Part, Part> previous = new Dictionary<Part, Part>();
            List<Part> open = new List<Part> { start };
            while (open.Count > 0)
            {
                Part part = open.OrderBy(p => length[p]).First();
                open.Remove(part);
                if (part == end) break;
                foreach (Part next in Joined(part))
                {
                    double through = length[part] + Length(next);
                    if (length.ContainsKey(next) && length[next] <= through) continue;
                    length[next] = through;
                    previous[next] = part;
                    open.Add(next);
                }
            }
            if (!length.ContainsKey(end)) throw new ArgumentException("No path between " + start.Name + " and " + end.Name + ".");

            pathLength = length[end];
            ObjectIdCollection path = new ObjectIdCollection();
            for (Part part = end; part != start; )
            {
                part = previous[part];
                path.Insert(0, new ObjectId(part));
            }
            return path;
        }

        private static double Length(Part part) => part is Pipe ? ((Pipe)part).Length3DCenterToCenter : 0;

        // a pipe joins its two structures; a structure, the pipes that end at it
        private static IEnumerable<Part> Joined(Part part)
        {
            Pipe pipe = part as Pipe;
            if (pipe != null) return new Part[] { pipe.StartStructure, pipe.EndStructure };
            return part.Network.Parts.OfType<Pipe>().Where(p => p.StartStructure == part || p.EndStructure == part);
        }

        // network NAME | structure NAME X Y Z | pipe NAME START END START_Z END_Z INNER_HEIGHT OUTER_HEIGHT [RADIUS]
        internal static List<Network> Read(string fileName)
        {
            List<Network> networks = new List<Network>();
            Dictionary<string, Structure> structures = new Dictionary<string, Structure>();
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                Func<int, double> number = i => double.Parse(words[i], CultureInfo.InvariantCulture);
                Part part;
                switch (words[0])
                {
                    case "network":
                        networks.Add(new Network { Name = words[1] });
                        continue;
                    case "structure":
                        part = structures[words[1]] = new Structure { Position = new Point3d(number(2), number(3), number(4)) };
                        break;
                    case "pipe":
                        part = new Pipe(structures[words[2]], structures[words[3]], number(4), number(5), words.Length > 8 ? number(8) : 0)
                        { InnerHeight = number(6), OuterHeight = number(7) };
                        break;
                    default:
                        throw new FormatException("Not a line of a drawing: " + line);
                }
                part.Name = words[1];
                part.Network = networks.Last();
                part.Network.Parts.Add(part);
            }
            return networks;
        }
    }
}
