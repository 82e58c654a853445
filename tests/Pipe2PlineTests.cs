/*
 * Runs the Pipe2Pline commands on network.txt and checks the 3D polylines they leave in model
 * space, vertex by vertex. Run feeds the prompts' answers through standard input, one per line,
 * where an empty line is Enter. It captures what the command writes. Dialog commands are answered
 * through Answer, which acts on the shown frmPipeNetworkOptions once the message loop goes idle.
 * Expected elevations add or subtract Offset, the half height scaled by the cosine of the pipe's
 * slope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace VellaVo.SMPipe2Pline
{
    // The commands run on the example's drawing, as the example host opens it, with their answers on standard input.
    public class Pipe2PlineTests
    {
        private static Database Open(string drawing) => Application.DocumentManager.Open(drawing).Database;

        /// <summary>
        /// Console input and output are swapped and not restored, so each call replaces the last
        /// one's streams.
        /// </summary>
        private static string Run(Action command, string answers)
        {
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(answers));
            Console.SetOut(output);
            command();
            return output.ToString();
        }

        /// <summary>
        /// Every entity in model space is cast to Polyline3d, in drawing order, so index 1 is the
        /// second polyline drawn.
        /// </summary>
        private static List<Point3dCollection> Polylines(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return modelSpace.Select(id => ((Polyline3d)tr.GetObject(id, OpenMode.ForRead)).Vertices).ToList();
            }
        }

        private static void AssertPoint(double x, double y, double z, Point3d point)
        {
            Assert.Equal(x, point.X, 3);
            Assert.Equal(y, point.Y, 3);
            Assert.Equal(z, point.Z, 3);
        }

        // moves a pipe's end by half a height, as the pipe slopes
        private static double Offset(double halfHeight, double fall, double planLength) =>
            halfHeight * Math.Cos(Math.Asin(fall / Math.Sqrt(planLength * planLength + fall * fall)));

        [Fact]
        public void Path_FollowsStraightThenCurvedPipeAtTop()
        {
            Database db = Open("network.txt");
            // The answers are start S1, end S3 and elevation T.
            Run(Pipe2Pline.PipeNetworkToPolyline3D, "S1\nS3\nT\n");

            Point3dCollection v = Assert.Single(Polylines(db));
            // The 13 vertices are 2 for P1, a second vertex at S2 where P2's different slope
            // changes the top, 9 points inside P2's quarter arc of 15π (about 47.1, so 9 whole
            // chords of 5), and P2's end.
            Assert.Equal(13, v.Count);
            double top1 = Offset(0.35, -0.3, 30), arc = 15 * Math.PI, top2 = Offset(0.35, -0.4, arc);
            AssertPoint(0, 0, 98.5 + top1, v[0]);
            AssertPoint(30, 0, 98.2 + top1, v[1]);
            AssertPoint(30, 0, 98.2 + top2, v[2]);
            // P2 turns left about (30, 30): chords of 5 (half the default 10, for a radius under 50)
            for (int i = 1; i <= 9; i++)
                AssertPoint(30 + 30 * Math.Sin(i / 6.0), 30 - 30 * Math.Cos(i / 6.0), 98.2 + top2 - 0.4 * 5 * i / arc, v[2 + i]);
            AssertPoint(60, 30, 97.8 + top2, v[12]);

            // from S3 back to S1, the first pipe P2 runs against the path: the same vertices, the other way
            Run(Pipe2Pline.PipeNetworkToPolyline3D, "S3\nS1\nT\n");
            // Polylines(db)[1] is the polyline from this second run, compared point for point with
            // the first one reversed.
            Assert.Equal(v.Cast<Point3d>().Reverse(), Polylines(db)[1].Cast<Point3d>());
        }

        [Fact]
        public void OnePipe_WhenTheEndIsEnter()
        {
            Database db = Open("network.txt");
            Run(Pipe2Pline.PipeNetworkToPolyline3D, "P3\n\nI\n");

            Point3dCollection v = Assert.Single(Polylines(db));
            Assert.Equal(2, v.Count);
            // The invert lies below the centre line, so the offset is subtracted here, where the
            // top in the other tests adds it.
            AssertPoint(0, 50, 99 - Offset(0.15, -0.4, 40), v[0]);
            AssertPoint(40, 50, 98.6 - Offset(0.15, -0.4, 40), v[1]);
        }

        [Fact]
        public void ChordLength_IsKeptAndUsedByTheNextPolylines()
        {
            Database db = Open("network.txt");
            // The leading c answer changes the chord length to 12 before the start and end are
            // picked. The elevation prompt is answered with Enter.
            Run(Pipe2Pline.PipeNetworkToPolyline3D, "c\n12\nS1\nS3\n\n");
            string output = Run(Pipe2Pline.PipeNetworkToPolyline3D, "S1\nS3\n\n");

            Assert.Contains("Chord Length = 12.00", output);
            // chords of 6 along P2's arc of 15 * pi: 7 of them
            Assert.All(Polylines(db), v =>
            {
                // The count is 3 vertices up to P2's start, 7 inside the arc (15π / 6 is about
                // 7.85) and the end. v[3] is the first arc point, 6 / 30 = 0.2 radians round the
                // arc. Its own Z is passed, so only the plan position is checked.
                Assert.Equal(11, v.Count);
                AssertPoint(30 + 30 * Math.Sin(0.2), 30 - 30 * Math.Cos(0.2), v[3].Z, v[3]);
            });
            Assert.Equal(2, Polylines(db).Count);
        }

        [Fact]
        public void EndPart_WithoutPathIsAskedAgain_SameStructureStops()
        {
            Database db = Open("network.txt");
            // P3 has no path from S1, so the end is asked for again. S1 then repeats the start,
            // which ends the command without drawing.
            string output = Run(Pipe2Pline.PipeNetworkToPolyline3D, "S1\nP3\nS1\n");

            int noPath = output.IndexOf("Error: No valid path between selected objects.");
            Assert.True(noPath > 0);
            Assert.Contains("Select ending structure", output.Substring(noPath));
            // The message keeps its trailing space, and EndsWith shows nothing is written after
            // it.
            Assert.EndsWith("Error: Same structure selected for starting and ending. ", output);
            Assert.Empty(Polylines(db));
        }

        [Fact]
        public void ArcRules()
        {
            // These three points run counter-clockwise round the origin, so start and end stay as
            // given. In the second call they run clockwise and come back swapped.
            SMMath.Arc3Pnts left = SMMath.smArc3Pnts(new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(-1, 0, 0));
            AssertPoint(0, 0, 0, left.radPnt);
            AssertPoint(1, 0, 0, left.stPnt);
            AssertPoint(-1, 0, 0, left.edPnt);
            SMMath.Arc3Pnts right = SMMath.smArc3Pnts(new Point3d(-1, 0, 0), new Point3d(0, 1, 0), new Point3d(1, 0, 0));
            AssertPoint(1, 0, 0, right.stPnt);
            AssertPoint(-1, 0, 0, right.edPnt);

            double degree = Math.PI / 180;
            // AATR gives the angle from the first to the second wrapped into one turn: 10 − 350 =
            // −340 becomes 20 degrees, and −10 − 10 = −20 becomes 340 degrees.
            Assert.Equal(20 * degree, SMMath.AATR(350 * degree, 10 * degree), 9);
            Assert.Equal(340 * degree, SMMath.AATR(10 * degree, -10 * degree), 9);
        }

        // answers the dialog of the next SM_P23DPD once it shows
        private static void Answer(Action<frmPipeNetworkOptions> answer)
        {
            EventHandler idle = null;
            // The handler unsubscribes before it answers, so it runs once and does not touch a
            // later dialog. It is declared null first so the lambda can name itself.
            idle = (sender, e) =>
            {
                System.Windows.Forms.Application.Idle -= idle;
                answer(Pipe2Pline.dialog);
            };
            System.Windows.Forms.Application.Idle += idle;
        }

        [Fact]
        public void Dialog_PolylinePerPipeOfTheChosenNetwork_ChoicesKept()
        {
            Database db = Open("network.txt");
            string emptyLength = null;
            Answer(dialog =>
            {
                dialog.txtChordLength.Text = "";
                dialog.btnOK.PerformClick();
                // The empty box fails OK's check, so DialogResult is still None and the error text
                // can be read before the second OK.
                if (dialog.DialogResult == DialogResult.None) emptyLength = dialog.lblError.Text;
                dialog.cboNetwork.SelectedIndex = 1;
                dialog.cboElevation.SelectedItem = "Top";
                dialog.txtChordLength.Text = "5";
                dialog.btnOK.PerformClick();
            });
            // No console answers are given, because every choice comes through the dialog.
            Run(Pipe2Pline.PipeNetworkToPolyline, "");

            Assert.Equal("Error: Must enter a value. ", emptyLength);
            List<Point3dCollection> polylines = Polylines(db);
            Assert.Equal(2, polylines.Count);
            AssertPoint(0, 50, 99 + Offset(0.175, -0.4, 40), polylines[0][0]);
            AssertPoint(40, 50, 98.6 + Offset(0.175, -0.4, 40), polylines[0][1]);
            // P4 turns right about (55, 70): 9 chords of 5 along its arc
            Assert.Equal(11, polylines[1].Count);
            // The centre is given each vertex's own Z, so the distance of 25 is measured in plan
            // only.
            Assert.All(polylines[1], p => Assert.Equal(25, (p - new Point3d(55, 70, p.Z)).Length, 6));

            string shown = null;
            Answer(dialog =>
            {
                shown = dialog.cboElevation.Text + " " + dialog.txtChordLength.Text;
                dialog.btnCancel.PerformClick();
            });
            Run(Pipe2Pline.PipeNetworkToPolyline, "");
            // The second dialog opens with the previous run's Top and 5, shown as 5.00, and its
            // Cancel draws nothing.
            Assert.Equal("Top 5.00", shown);
            Assert.Equal(2, Polylines(db).Count);

            // The temporary file is empty, so the drawing holds no networks.
            Open(Path.GetTempFileName());
            Assert.Contains("No Pipe Networks found.", Run(Pipe2Pline.PipeNetworkToPolyline, ""));
        }

        [Fact]
        public void SDTools_ChecksTheNumbers()
        {
            // StrFloat returns true on an error and leaves the message in ErrString. Mode 1
            // rejects an empty string, and mode 2 accepts it but rejects a malformed number.
            Assert.True(SDTools.StrFloat("", 1));
            Assert.Equal("Requires numeric value.", SDTools.ErrString);
            Assert.False(SDTools.StrFloat("", 2));
            Assert.True(SDTools.StrFloat("1.2.3", 2));
            Assert.False(SDTools.StrFloat("0", 5));
            Assert.True(SDTools.StrFloat("-2", 5));
            Assert.Equal("Value must be positive.", SDTools.ErrString);
            // The surrounding spaces are ignored, so " 0 " fails only as zero.
            Assert.True(SDTools.StrFloat(" 0 ", 3));
            Assert.Equal("Value must be nonzero.", SDTools.ErrString);
            Assert.True(SDTools.StrFloat("0", 7));
            Assert.Equal("Value must be positive and nonzero.", SDTools.ErrString);
            Assert.False(SDTools.StrFloat("-2.5", 3));

            // Enter in the chord length box: the value is checked, and written to the precision when good
            TextBox box = new TextBox();
            Label error = new Label();
            // Each triple is the text typed, the text after Enter and the error label after Enter.
            // A good value is rewritten to two decimals and clears the label, and a bad one is
            // left as typed.
            foreach (string[] entered in new[] { new[] { ".", ".", "Requires numeric value." }, new[] { "5", "5.00", "" },
                                                  new[] { "2000", "2000", "Error: Value must be between to 0.01 and 1000.00." } })
            {
                box.Text = entered[0];
                // No OK button is passed.
                SDTools.textboxIsNumber(box, new KeyPressEventArgs('\r'), null, error, 0.01, 1000, 2);
                Assert.Equal(entered[1], box.Text);
                Assert.Equal(entered[2], error.Text);
            }
            box.Text = "7";
            SDTools.textboxIsNumber(box, new KeyPressEventArgs('\r'), null, null, 0.01, 1000, 2);   // a box with no error label
            Assert.Equal("7.00", box.Text);
            KeyPressEventArgs letter = new KeyPressEventArgs('a');
            SDTools.textboxIsNumber(box, letter, null, error, 0.01, 1000, 2);
            // Handled set to true means the letter is kept out of the box.
            Assert.True(letter.Handled);
        }
    }
}
