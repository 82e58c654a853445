/*
 * Provides two AutoCAD commands that trace Civil 3D pipes as 3D polylines. The interactive command
 * picks a start and an end part and confirms a network path exists with checkNetwork. It then asks
 * which pipe elevation to follow and calls buildPolyline, while the dialog command calls
 * buildPolyline once per pipe of a chosen network. buildPolyline opens a transaction and stores it
 * in _tr, which getPipesEnds and createPolyline then use, so those two must only run inside it.
 * getPipesEnds walks the ordered parts, keeps only pipes, chains their ends into one vertex list
 * offset vertically by the chosen position, and breaks curved pipes into chords of the stored
 * chord length.
 */
#define DEBUG

using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
namespace VellaVo.SMPipe2Pline
{
    public class Pipe2Pline
    {
        /// <summary>
        /// Which height of the pipe section the vertices follow: Top and Bottom sit half the outer
        /// height above or below the centreline, Crown and Invert half the inner height, and Center
        /// on the centreline itself.
        /// </summary>
        public enum VerticalPosition
        {
            Top,
            Crown,
            Center,
            Invert,
            Bottom
        }

        /// <summary>
        /// Every created polyline takes its lineweight from its layer.
        /// </summary>
        private const LineWeight POLY_OPTIONS_LINE_WEIGHT = LineWeight.ByLayer;

        /// <summary>
        /// _partFrom and _partTo are the two ends handed to the network path search; for a single
        /// pipe both may be that same pipe.
        /// </summary>
        private ObjectId _partFrom;
        private ObjectId _partTo;
        private VerticalPosition _vertPos;

        /// <summary>
        /// Static, so it holds the last dialog shown by SM_P23DPD between runs; each run assigns a
        /// new one.
        /// </summary>
        public static frmPipeNetworkOptions dialog = null;
        /// <summary>
        /// Set by buildPolyline and checkNetwork when they start their transaction. getPipesEnds
        /// and createPolyline read objects and add the polyline through it, so they are only valid
        /// while buildPolyline's using block is open.
        /// </summary>
        private Transaction _tr;

        /// <summary>
        /// Registers SM_P23DP: prompt for a start and an end part, verify a path, pick an
        /// elevation, then build one 3D polyline along the path.
        /// </summary>
        [CommandMethod("LorreZoCommands", "SM_P23DP", null, CommandFlags.Modal, null, "LorreZo23.chm", "P23DP")]
        static public void PipeNetworkToPolyline3D()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            // The chord length is read from the drawing, falling back to 10, so the last value
            // entered in this drawing is reused.
            double length = SMTools.GetDwg("LorreZoPipeLength", 10.0);
            ed.WriteMessage("\nCreate a planview 3D polyline along a Civil 3D pipe network. ");
            ed.WriteMessage("\nSettings: Chord Length = " + length.ToString("0.00"));

            ObjectId startEntId = new ObjectId();
            ObjectId endEntId = new ObjectId();
            // Loops until a part is picked. Choosing the keyword instead lets the user change the
            // chord length and then prompts again, and any other result ends the command.
            for (; ; )
            {
                PromptEntityOptions peo = new PromptEntityOptions("\nSelect starting structure or pipe or");
                peo.SetRejectMessage("\nSelected entity must be of type: Structure, Pipe ");
                // Set the property to indicate the type of entity that is allowed:
                peo.AddAllowedClass(typeof(Pipe), true);
                peo.AddAllowedClass(typeof(Structure), true);
                peo.Keywords.Add("Chord length");
                peo.AppendKeywordsToMessage = true;

                PromptEntityResult per = ed.GetEntity(peo);

                if (per.Status == PromptStatus.OK)
                {
                    startEntId = per.ObjectId;
                    break;
                }
                else if (per.Status == PromptStatus.Keyword)
                {
                    PromptDoubleOptions op = new PromptDoubleOptions("\nEnter chord length");
                    op.DefaultValue = length;
                    op.AllowNegative = false;
                    // Zero and negative lengths are refused at the prompt; a zero step would stop
                    // the chord loop in getPipesEnds from advancing.
                    op.AllowZero = false;
                    op.UseDefaultValue = true;
                    PromptDoubleResult tres = ed.GetDouble(op);
                    // Only Cancel aborts. The new value is saved to the drawing straight away,
                    // even if later steps are cancelled.
                    if (tres.Status == PromptStatus.Cancel) return;
                    length = tres.Value;
                    SMTools.SetDwg("LorreZoPipeLength", length);
                }
                else
                {
                    return;
                }
            }

            PromptEntityOptions peo1 = new PromptEntityOptions("\nSelect ending structure or pipe (enter for single pipe): ");
            peo1.SetRejectMessage("\nSelected entity must be of type: Structure, Pipe ");
            // Set the property to indicate the type of entity that is allowed:
            peo1.AddAllowedClass(typeof(Pipe), true);
            peo1.AddAllowedClass(typeof(Structure), true);

            // next stays true while the chosen pair has no network path. The end prompt therefore
            // repeats until a connected part is picked, the single-pipe case applies, or the
            // command ends.
            bool next = true;
            bool single = false;
            while (next)
            {
                PromptEntityResult per1 = ed.GetEntity(peo1);
                if (per1.Status == PromptStatus.OK)
                {

                }
                else if (startEntId.ObjectClass == RXObject.GetClass(typeof(Pipe)))
                {
                    // Any non-OK result, such as Enter, after picking a pipe as the start means
                    // that pipe alone is traced. With a structure as the start there is nothing to
                    // trace, so the command ends.
                    single = true;
                }
                else
                {
                    return;
                }

                if (single) { next = false; continue; }

                endEntId = per1.ObjectId;
                // The same pipe picked twice is allowed and later handled like a single pipe, but
                // one structure on its own gives no pipe to follow.
                if (startEntId == endEntId && endEntId.ObjectClass == RXObject.GetClass(typeof(Structure)))
                {
                    ed.WriteMessage("\nError: Same structure selected for starting and ending. ");
                    return;
                }

                // The position only matters when vertices are built; here the object is used just
                // to test for a path. checkNetwork returns true when none exists, which keeps the
                // loop going.
                Pipe2Pline p2pl = new Pipe2Pline(startEntId, endEntId, VerticalPosition.Invert);
                next = p2pl.checkNetwork();
            }

            // Capitals mark the shortcut letters: CRown and CEnter both start with C, so two
            // letters tell them apart. StringResult returns the keyword as written here, which is
            // what the switch matches.
            PromptKeywordOptions pko = new PromptKeywordOptions("\nPipe elevation to use [Top/CRown/CEnter/Invert/Bottom]", "Top CRown CEnter Invert Bottom");
            pko.Keywords.Default = "Invert";
            PromptResult pr = ed.GetKeywords(pko);
            if (pr.Status != PromptStatus.OK) return;
            VerticalPosition vertPos = VerticalPosition.Invert;
            switch (pr.StringResult)
            {
                case "Top": vertPos = VerticalPosition.Top; break;
                case "CRown": vertPos = VerticalPosition.Crown; break;
                case "CEnter": vertPos = VerticalPosition.Center; break;
                case "Invert": vertPos = VerticalPosition.Invert; break;
                case "Bottom": vertPos = VerticalPosition.Bottom; break;
            }

            // A fresh object carries the chosen elevation. In the single-pipe case endEntId is
            // still the empty ObjectId, which buildPolyline does not use when single is true.
            Pipe2Pline p2p = new Pipe2Pline(startEntId, endEntId, vertPos);
            ObjectId firstPl = p2p.buildPolyline(single, startEntId, endEntId);

            if (firstPl == ObjectId.Null)
                ed.WriteMessage("\nError: Could not create the polyline. ");
            else
                ed.WriteMessage("\n3D Polyline successfully created. ");
        }

        /// <summary>
        /// Only stores the inputs; nothing is read from the drawing until buildPolyline or
        /// checkNetwork runs.
        /// </summary>
        public Pipe2Pline(ObjectId i_from, ObjectId i_to, VerticalPosition i_vertPos)
        {
            _partFrom = i_from;
            _partTo = i_to;
            _vertPos = i_vertPos;
        }

        /// <summary>
        /// Builds the vertex list for a single pipe, or for the path between the two parts, and
        /// adds one 3D polyline to model space. Returns its id, or ObjectId.Null when there are no
        /// parts or no vertices.
        /// </summary>
        public ObjectId buildPolyline(bool single, ObjectId i_from, ObjectId i_to)
        {
            ObjectId plineId = ObjectId.Null;

            // The transaction is also stored in _tr because getPipesEnds and createPolyline read
            // through it; the extra braces only scope the block.
            Transaction tr = _tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            {
                using (tr)
                {
                    ObjectIdCollection shortestPath = null;
                    // One pipe, or the same pipe picked at both ends, needs no path search: the
                    // path is just that pipe.
                    if (single || (i_from == i_to && i_from.ObjectClass == RXObject.GetClass(typeof(Pipe))))
                    {
                        shortestPath = new ObjectIdCollection();
                        shortestPath.Add(i_from);
                    }
                    else
                    {
                        shortestPath = getShortestPath();
                    }

                    // Returning before Commit disposes the transaction uncommitted, so nothing is
                    // written. A path holding only structures yields no vertices and takes the
                    // second exit.
                    if (shortestPath.Count == 0) return plineId;

                    Point3dCollection v = getPipesEnds(shortestPath);
                    if (v.Count == 0) return plineId;


                    plineId = createPolyline(v);

                    tr.Commit();
                }
            }
            return plineId;
        }

        /// <summary>
        /// Asks the network for a path between the two stored parts only to see whether it throws;
        /// the path itself is discarded. Returns true when no path was found, the opposite sense of
        /// a success flag.
        /// </summary>
        public bool checkNetwork()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            bool bad = false;

            Transaction tr = _tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            {
                using (tr)
                {
                    double length = double.NaN;
                    try
                    {
                        ObjectIdCollection shortestPath =
                            Network.FindShortestNetworkPath(_partFrom, _partTo, ref length);
                    }
                    catch
                    {
                        ed.WriteMessage("\nError: No valid path between selected objects. ");
                        bad = true;
                    }
                    tr.Commit();
                }
            }

            return bad;
        }

        /// <summary>
        /// Must run inside buildPolyline's transaction. When the end part is a pipe it is appended
        /// to the returned collection, so getPipesEnds also traces it as the last item.
        /// </summary>
        private ObjectIdCollection getShortestPath()
        {
            double length = double.NaN;
            ObjectIdCollection shortestPath =
                Network.FindShortestNetworkPath(_partFrom, _partTo, ref length);
            // The #define DEBUG at the top of the file keeps these Debug.Print calls compiled in,
            // so the path is written to any attached debug listener.
            Debug.Print(string.Format("\nFrom {0}: {1} to {2}:{3}", _partFrom.ObjectClass.Name, _partFrom, _partTo.ObjectClass.Name, _partTo));

            if (_partTo.ObjectClass == RXObject.GetClass(typeof(Pipe)))
                shortestPath.Add(_partTo);
            return shortestPath;
        }

        /// <summary>
        /// Turns the ordered path into plan-and-elevation vertices. Items that are not pipes are
        /// skipped, each pipe is oriented to continue from the previous vertex, shared ends are not
        /// repeated, and curved pipes are replaced by points stepped along their arc.
        /// </summary>
        private Point3dCollection getPipesEnds(ObjectIdCollection i_path)
        {
            Point3dCollection vertices = new Point3dCollection();
            int pipeCount = 0;
            foreach (ObjectId pipeId in i_path)
            {
                Debug.Print(string.Format("  {0}:{1}", pipeId.ObjectClass.Name, pipeId));
                if (pipeId.ObjectClass == RXObject.GetClass(typeof(Pipe)))
                {
                    Pipe pipe = _tr.GetObject(pipeId, OpenMode.ForRead) as Pipe;

                    double pipeRadius = pipe.Radius;

                    // The first pipe is laid in its own start-to-end direction because nothing
                    // precedes it. When the second pipe arrives (pipeCount was 1), the list is
                    // reversed if that pipe's start lies nearer vertices[0] than the last vertex.
                    // For example, distances 2 and 40 flip the list so it ends beside the second
                    // pipe.
                    if (1 == pipeCount++)   // the first pipe's vertices run towards the second pipe
                    {
                        double len0 = (pipe.StartPoint - vertices[0]).Length;
                        double len1 = (pipe.StartPoint - vertices[vertices.Count - 1]).Length;
                        if (len1 > len0)
                        {
                            // Swaps from both ends inward in place; with 5 vertices it swaps 0
                            // with 4 and 1 with 3, and leaves 2.
                            for (int i = 0, j = vertices.Count - 1; i < j; i++, j--)
                            {
                                Point3d temp = vertices[i];
                                vertices[i] = vertices[j];
                                vertices[j] = temp;
                            }
                        }
                    }


                    Point3d stpt;
                    Point3d endpt;
                    // Fewer than two vertices means this is the first pipe, which keeps its own
                    // direction.
                    if (2 > vertices.Count)
                    {
                        stpt = pipe.StartPoint;
                        endpt = pipe.EndPoint;
                    }
                    else
                    {
                        // Later pipes start at whichever end lies nearer the last vertex, so a
                        // pipe drawn against the flow is walked backwards. For example, ends 0.1
                        // and 50 away pick the first.
                        double lenSt = (pipe.StartPoint - vertices[vertices.Count - 1]).Length;
                        double lenEnd = (pipe.EndPoint - vertices[vertices.Count - 1]).Length;

                        if (lenSt < lenEnd)
                        {
                            stpt = pipe.StartPoint;
                            endpt = pipe.EndPoint;
                        }
                        else
                        {
                            stpt = pipe.EndPoint;
                            endpt = pipe.StartPoint;
                        }
                    }

                    // Offset from the centreline for the chosen position; for example, Invert with
                    // an inner height of 0.6 gives -0.3.
                    double avert = 0;
                    switch (_vertPos)
                    {
                        case VerticalPosition.Bottom: avert = -pipe.OuterHeight / 2; break;
                        case VerticalPosition.Invert: avert = -pipe.InnerHeight / 2; break;
                        case VerticalPosition.Center: avert = 0; break;
                        case VerticalPosition.Crown: avert = pipe.InnerHeight / 2; break;
                        case VerticalPosition.Top: avert = pipe.OuterHeight / 2; break;
                    }
                    // The offset is scaled by the cosine of the pipe's slope angle. A rise of 1
                    // over a 3D length of 10 gives asin(0.1) ≈ 0.1002 and cos ≈ 0.995, so -0.3
                    // becomes about -0.2985.
                    double ang = Math.Asin((endpt.Z - stpt.Z) / pipe.Length3DCenterToCenter);
                    avert *= Math.Cos(ang);

                    Point3d st = new Point3d(stpt.X, stpt.Y, stpt.Z + avert);
                    Point3d end = new Point3d(endpt.X, endpt.Y, endpt.Z + avert);

                    // A start point within 1e-06 of the last vertex in X, Y and Z is the end of
                    // the previous pipe and is not added again, so adjoining pipes share one
                    // vertex.
                    if (vertices.Count > 0)
                    {
                        Point3d verlast = vertices[vertices.Count - 1];
                        if (
                            (SMMath.smEqual(verlast.X, st.X, 1e-06))
                            &&
                            (SMMath.smEqual(verlast.Y, st.Y, 1e-06))
                            &&
                            (SMMath.smEqual(verlast.Z, st.Z, 1e-06))
                            )
                        {
                        }
                        else
                        {
                            vertices.Add(st);
                        }
                    }
                    else
                    {
                        vertices.Add(st);
                    }

                    // A radius of zero is treated as a straight pipe, which needs only its end
                    // point.
                    if (0.0 == pipeRadius)
                    {
                        vertices.Add(end);
                    }
                    else
                    {
                        // For a curved pipe, the point at the middle parameter and the two ends
                        // fix the plan arc: its centre, its counter-clockwise start and end, and
                        // the sweep angle. The arc length in plan is sweep times radius.
                        double t0 = pipe.StartParam;
                        double t1 = pipe.EndParam;
                        double tmid = (t0 + t1) / 2;
                        Point3d poiMid = pipe.GetPointAtParam(tmid);
                        SMMath.Arc3Pnts arcPnts = SMMath.smArc3Pnts(stpt, poiMid, endpt);
                        Point3d arcStPnt = arcPnts.stPnt;
                        Point3d arcEdPnt = arcPnts.edPnt;
                        Point3d arcCentPnt = arcPnts.radPnt;

                        double arcSt = SMPoints.Angle(arcCentPnt, arcStPnt);
                        double arcEd = SMPoints.Angle(arcCentPnt, arcEdPnt);
                        double arcAlen = SMMath.AATR(arcSt, arcEd);
                        double arcLen = arcAlen * pipeRadius;

                        // The chord length is read again from the drawing. For a radius below 50
                        // it is halved when it is at least 10 and otherwise set to 5, so 10
                        // becomes 5 and 4 also becomes 5.
                        double LorreZoPipeLength = SMTools.GetDwg("LorreZoPipeLength", 10.0);
                        if (pipeRadius < 50)
                        {
                            if (10.0 <= LorreZoPipeLength)
                                LorreZoPipeLength /= 2.0;
                            else
                                LorreZoPipeLength = 5.0;
                        }
                        double currLen = LorreZoPipeLength;
                        double stz = st.Z;
                        double edz = end.Z;

                        // Elevation changes linearly with distance along the arc, as a rise per
                        // unit length; for example, from 101 to 99 over an arc of 20 gives -0.1.
                        double diffz = (edz - stz) / arcLen;

                        // Only the sign of the bulge is used below; it starts positive because the
                        // sweep is measured counter-clockwise.
                        SMMath.Arc2Bulge res = SMMath.smArc2Bulge(arcSt, arcEd, arcCentPnt, pipeRadius);
                        double bulge = res.bulge;

                        // If the pipe's own end is not the arc's counter-clockwise end, the pipe
                        // runs clockwise and the sign flips.
                        if (!SMMath.smEqual(end.X, arcEdPnt.X, 1e-06) || !SMMath.smEqual(end.Y, arcEdPnt.Y, 1e-06))
                        {
                            bulge = -bulge;
                        }
                        double ang1;
                        double angn;
                        // Either way, stepping starts at the pipe's start point. A
                        // counter-clockwise pipe starts at arcSt and steps by +chord/radius; a
                        // clockwise one starts at arcEd, which is its start because smArc3Pnts
                        // swapped the ends, and steps the other way.
                        if (0.0 < bulge)
                        {
                            ang1 = LorreZoPipeLength / pipeRadius;
                            angn = arcSt;
                        }
                        else
                        {
                            ang1 = -(LorreZoPipeLength / pipeRadius);
                            angn = arcEd;
                        }


                        // A point is added at each whole chord along the arc while still short of
                        // its length, with its elevation taken from that distance. With an arc of
                        // 12 and a chord of 5, points fall at 5 and 10, and the loop stops at 15.
                        while (currLen < arcLen)
                        {
                            double currz = stz + diffz * currLen;
                            currLen = currLen + LorreZoPipeLength;
                            angn = angn + ang1;
                            arcEdPnt = SMPoints.Polar(arcCentPnt, angn, pipeRadius);
                            arcEdPnt = new Point3d(arcEdPnt.X, arcEdPnt.Y, currz);
                            vertices.Add(arcEdPnt);
                        }
                        // The true end is appended unless the last point placed already coincides
                        // with it in plan, which keeps the final vertex from appearing twice.
                        if (!SMMath.smEqual(end.X, arcEdPnt.X, 1e-06) || !SMMath.smEqual(end.Y, arcEdPnt.Y, 1e-06))
                        {
                            vertices.Add(end);
                        }
                    }
                }
            }

            return vertices;
        }

        /// <summary>
        /// Makes an open simple 3D polyline through the vertices in order and adds it through _tr,
        /// so the caller's commit decides whether it is kept.
        /// </summary>
        private ObjectId createPolyline(Point3dCollection i_vertices)
        {
            ObjectId oid = ObjectId.Null;
            Polyline3d pl = new Polyline3d(Poly3dType.SimplePoly, i_vertices, false);
            pl.SetDatabaseDefaults();
            pl.LineWeight = POLY_OPTIONS_LINE_WEIGHT;

            oid = AppendEntity(pl, _tr);
            return oid;
        }

        /// <summary>
        /// Adds the entity to model space of the working database and registers it with the
        /// transaction, which then owns it. The transaction must still be committed for the entity
        /// to stay.
        /// </summary>
        public static ObjectId AppendEntity(Autodesk.AutoCAD.DatabaseServices.Entity i_Ent, Transaction i_Tr)
        {
            Database workingDatabase = HostApplicationServices.WorkingDatabase;
            BlockTable acBlkTbl = (BlockTable)i_Tr.GetObject(workingDatabase.BlockTableId, OpenMode.ForRead, false);
            BlockTableRecord acBlkTblRec = (BlockTableRecord)i_Tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);

            ObjectId oid = acBlkTblRec.AppendEntity(i_Ent);
            i_Tr.AddNewlyCreatedDBObject(i_Ent, true);
            return oid;
        }
        /// <summary>
        /// Registers SM_P23DPD: choose a network, elevation and chord length in a dialog, then
        /// trace every pipe of that network as its own 3D polyline.
        /// </summary>
        [CommandMethod("LorreZoCommands", "SM_P23DPD", null, CommandFlags.Modal, null, "LorreZo23.chm", "P23DPD")]
        static public void PipeNetworkToPolyline()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            double length = SMTools.GetDwg("LorreZoPipeLength", 10.0);
            ed.WriteMessage("\nCreate a planview 3D polyline along a Civil 3D pipe network. ");
            ed.WriteMessage("\nSettings: Chord Length = " + length.ToString("0.00"));

            // The elevation choice is stored as text in the dialog's spellings, which the switch
            // below matches.
            string elevType = SMTools.GetDwg("LorreZoPipeElevationType", "Invert");

            string pipename = "";
            CivilDocument doc = CivilApplication.ActiveDocument;
            ObjectIdCollection ids = doc.GetPipeNetworkIds();

            List<string> networkNames = new List<string>();
            string netname = "";
            // The first pass only collects network names for the dialog; the ids are kept so the
            // second pass can look up the chosen network again.
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Network network = (Network)tr.GetObject(id, OpenMode.ForRead);

                    netname = network.Name;
                    networkNames.Add(netname);
                }
                tr.Commit();
            }

            if (networkNames.Count < 1)
            {
                ed.WriteMessage("\nNo Pipe Networks found. ");
                return;
            }

            dialog = new frmPipeNetworkOptions(length, elevType, networkNames);
            Application.ShowModalDialog(dialog);
            // A null NetworkName is taken as the dialog being dismissed, and nothing is saved.
            if (dialog.NetworkName == null) return;

            elevType = dialog.elevType;
            length = dialog.chordLength;
            // Choices are saved before any polyline is made, so getPipesEnds, which rereads the
            // chord length from the drawing, uses the new value.
            SMTools.SetDwg("LorreZoPipeElevationType", elevType);
            SMTools.SetDwg("LorreZoPipeLength", length);

            VerticalPosition vertPos = VerticalPosition.Invert;
            // Any text other than the five names leaves Invert.
            switch (elevType)
            {
                case "Top": vertPos = VerticalPosition.Top; break;
                case "Crown": vertPos = VerticalPosition.Crown; break;
                case "Center": vertPos = VerticalPosition.Center; break;
                case "Invert": vertPos = VerticalPosition.Invert; break;
                case "Bottom": vertPos = VerticalPosition.Bottom; break;
            }

            // Each buildPolyline call starts its own transaction nested in this one. The polylines
            // become permanent only when this outer transaction commits at the end.
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Network network = (Network)tr.GetObject(id, OpenMode.ForRead);
                    netname = network.Name;
                    // Networks are matched by name, so if two share the chosen name, both are
                    // traced.
                    if (dialog.NetworkName != netname) continue;

                    ObjectIdCollection pipeIds = network.GetPipeIds();
                    // The try covers the whole pipe loop. An exception stops the remaining pipes
                    // of this network, reports the pipe last read, and skips the count message.
                    try
                    {
                        int successCount = 0;
                        foreach (ObjectId pipeId in pipeIds)
                        {
                            Pipe apipe = (Pipe)tr.GetObject(pipeId, OpenMode.ForRead);
                            pipename = apipe.Name;

                            // Passing the pipe as both ends with single set makes each polyline
                            // follow just that pipe.
                            Pipe2Pline p2p = new Pipe2Pline(pipeId, pipeId, vertPos);
                            ObjectId pId = p2p.buildPolyline(true, pipeId, pipeId);

                            if (pId == ObjectId.Null)
                                ed.WriteMessage("\nError: Could not create the polyline for pipe: " + pipename);
                            else successCount++;
                        }
                        if (successCount != 0) ed.WriteMessage("\nCreated " + successCount + " 3D Polylines. ");
                    }
                    catch
                    {
                        ed.WriteMessage("\nError: Could not create the polyline for pipe: " + pipename);
                    }
                }
                tr.Commit();
            }
        }
    }
}  // end of namespace VellaVo.SMPipe2Pline
