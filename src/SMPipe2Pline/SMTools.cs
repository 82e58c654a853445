/*
 * Stores named settings in the drawing so they persist with it. Each read or write opens its own
 * transaction on the working database, so calls work both alone and inside a caller's open
 * transaction, as in getPipesEnds.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace VellaVo.SMPipe2Pline
{
    class SMTools
    {
        // settings kept in the drawing: an Xrecord under the setting's name in the named objects dictionary
        public static double GetDwg(string name, double defValue)
        {
            TypedValue[] values = GetXrecord(name);
            // Only the first value is read; a missing entry gives the default, such as 10 for the
            // chord length in a new drawing.
            return ((values == null) ? defValue : Convert.ToDouble(values[0].Value));
        }

        public static string GetDwg(string name, string defValue)
        {
            TypedValue[] values = GetXrecord(name);
            return ((values == null) ? defValue : Convert.ToString(values[0].Value));
        }

        public static void SetDwg(string name, double value)
        {
            SetXrecord(name, new TypedValue((int)DxfCode.Real, value));
        }

        public static void SetDwg(string name, string value)
        {
            SetXrecord(name, new TypedValue((int)DxfCode.Text, value));
        }

        private static TypedValue[] GetXrecord(string name)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (!nod.Contains(name)) return (null);   // not set in this drawing
                Xrecord xrec = (Xrecord)tr.GetObject(nod.GetAt(name), OpenMode.ForRead);
                // This transaction only reads, so leaving it uncommitted when it is disposed loses
                // nothing.
                return (xrec.Data.AsArray());
            }
        }

        private static void SetXrecord(string name, TypedValue value)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // Each write replaces the whole entry with a new one-value Xrecord under the same
                // key, so a setting always holds just its latest value, typed by the last call.
                Xrecord xrec = new Xrecord();
                xrec.Data = new ResultBuffer(value);
                nod.SetAt(name, xrec);
                tr.AddNewlyCreatedDBObject(xrec, true);
                tr.Commit();
            }
        }
    }
}
