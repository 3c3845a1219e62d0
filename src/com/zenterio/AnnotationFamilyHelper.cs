/*
 * Loads a Revit family symbol from a .rfa file located through the executing assembly, then uses
 * it to place an instance at a point in a view or to hide or show that symbol's category in a
 * view. Each internal helper reloads the family through the same private overload, which reports
 * failure by returning false and logging instead of throwing. The internal helpers catch
 * exceptions themselves rather than letting them reach the caller.
 */
using System;
using Autodesk.Revit.DB;
using System.IO;
using System.Reflection;
using com.zenterio;


namespace com.zenterio
{
    public static class AnnotationFamilyHelper
    {

        private const string SYMBOL_FAMILY_NAME = "ZenteRioHotspot";
        private const string SYMBOL_FAMILY_FILENAME= "ZenteRioHotspot.rfa";
        

        static Uri getFamilyPath()
        {
            var fileInfo = System.IO.IO.getDllFolder(Assembly.GetExecutingAssembly()).getChild(SYMBOL_FAMILY_FILENAME);
            return new Uri(fileInfo.fullPath());
        }
        /// <summary>
        /// Returns true only when LoadFamilySymbol reports success; an exception is logged and
        /// turned into false, with symbol reset to null beforehand.
        /// </summary>
        static bool loadRevitFamily(Autodesk.Revit.DB.Document doc, string familyFilePath, string symbolName, out FamilySymbol symbol)
        {
            bool ret = false;
            symbol = null;
            try
            {
                if (doc.LoadFamilySymbol(familyFilePath, symbolName, out symbol))
                {
                    ret = true;
                }
            }
            catch (Exception err)
            {
                Log.e("Error loading family! err=" + err.Message);
            }
            return ret;
        }

        /// <summary>
        /// hide defaults to true; passing false makes the symbol's category visible again in
        /// activeView.
        /// </summary>
        internal static void hideAnnotationSymbol(Autodesk.Revit.DB.Document doc, View activeView, bool hide = true)
        {
            try
            {
                FamilySymbol familySymbol;
                // The boolean result is ignored; if loading fails, familySymbol stays null and the
                // Category access throws, which the catch below logs.
                loadRevitFamily(doc, getFamilyPath().LocalPath, SYMBOL_FAMILY_NAME, out familySymbol);
                activeView.SetCategoryHidden(familySymbol.Category.Id, hide);
            }
            catch (Exception err)
            {
                Log.e("Can't load/hide family! err=" + err.Message);
            }
        }

        internal static void createAnnotationFamily(Autodesk.Revit.DB.Document doc, View activeView, XYZ pointToShow)
        {
            try
            {
                FamilySymbol symbol = null;
                loadRevitFamily(doc, getFamilyPath().LocalPath, SYMBOL_FAMILY_NAME, out symbol);

                // Any failure, including a null symbol, is logged, and no marker appears.
                doc.Create.NewFamilyInstance(pointToShow, symbol, activeView);
            }
            catch (Exception err)
            {
                Log.e("Can't create marker! err=" + err.Message);
            }
        }

        internal static void loadRevitFamily(Autodesk.Revit.DB.Document doc, out FamilySymbol symbol)
        {
            try
            {
                loadRevitFamily(doc, getFamilyPath().LocalPath, SYMBOL_FAMILY_NAME, out symbol);
            }
            catch (Exception)
            {
                // The inner overload already catches its own load errors, so this mainly covers
                // failures while building the family path.
                symbol = null;
            }
        }
    }
}
