using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using com.zenterio.datamodel;
using com.zenterio;


namespace com.zenterio
{
  /**
   * Generates a new 3d view.
   * 
   * When creating a 3D view-point, it has to be inside the borders of the current view-point that the user is currently locating at.
   */


  public class Revit3dViewGenerator : IExternalEventHandler
  {
    private XYZ pointOf3dView;

    private HbExporterSettings userSettings;

    public Revit3dViewGenerator(HbExporterSettings userSettings)
    {
      this.userSettings = userSettings;
    }

    /// <summary>
    /// This constructor leaves userSettings null, so only the single-icon path in Execute is usable
    /// with it.
    /// </summary>
    public Revit3dViewGenerator(XYZ pointOnScreen)
    {
      this.pointOf3dView = pointOnScreen;
    }

    public void Execute(UIApplication app)
    {
      UIDocument uidoc = app.ActiveUIDocument;
      var alignmentMessage = HbRevitAppManager.instance().getPluginWebserver(false)?.alignmentMessage;
      // Nothing to do without a document, or with neither an alignment nor a clicked point.
      if (uidoc == null || (alignmentMessage == null && this.pointOf3dView== null))
      {
        return;
      }

      Autodesk.Revit.DB.Document doc = uidoc.Document;
      using (Transaction trans = new Transaction(doc))
      {
        // A clicked point only gets a marker; otherwise the alignment's hotspots are placed.
        if (this.pointOf3dView != null)
        {
          trans.Start("Showing icon");

            AnnotationFamilyHelper.createAnnotationFamily(doc, uidoc.Document.ActiveView, pointOf3dView);
            trans.Commit();
        }
        else
        {
            trans.Start("drawing");

            FamilySymbol familySymbol = null;
            AnnotationFamilyHelper.loadRevitFamily(doc, out familySymbol);

            var view = app.ActiveUIDocument.ActiveView;
            // Unhides the marker category so the placed hotspots are visible in this view.
            AnnotationFamilyHelper.hideAnnotationSymbol(doc, view, false);

            BoundingBoxXYZ cropBox = view.CropBoxV2();

            // The crop box extent maps hotspot fractions to model coordinates.
            var boxWidth = Math.Abs(cropBox.Max.X - cropBox.Min.X);
            var boxHeight = Math.Abs(cropBox.Max.Y - cropBox.Min.Y);


            HashSet<String> existingNames = new HashSet<string>();
            for (var index = 0; index < alignmentMessage.floorplanSlide.floorplanDetails.hotspotsV2.Count; index++)
            {
                FloorplanItem hotspot = alignmentMessage.floorplanSlide.floorplanDetails.hotspotsV2[index];
                
                var xPercent = hotspot.x;
                var yPercent = hotspot.y;

                // Hotspot x and y are fractions of the crop box, e.g. x 0.25 on a 40 ft wide box
                // is 10 ft from Min.X.
                var xOnScreen = xPercent * boxWidth;
                var yOnScreen = yPercent * boxHeight;
                
                var xInModel = xOnScreen+ cropBox.Min.X;
                yOnScreen += cropBox.Min.Y;

                // Markers and views sit at the crop box bottom plus the configured height in feet.
                XYZ hotspotPosition = new XYZ(xInModel, yOnScreen, cropBox.Min.Z + userSettings.heightOfNew3dViewsInFeet);
                try
                {
                    // A failed marker is logged and the loop goes on, so the view is still
                    // created.
                    doc.Create.NewFamilyInstance(hotspotPosition, familySymbol, uidoc.Document.ActiveView);
                }
                catch (Exception err)//catch any error in the operation and just ignore it
                {
                    Log.e(err.Message);
                }

                Slide slideEntityReferencedByHotspot = Slide.getSlideForId(alignmentMessage.floorplanSlide, hotspot.sId);
                //seems there could be two series with identical names, therefor we have to add a unique string
                //so this series will be added correctly.
                if (!existingNames.Add(slideEntityReferencedByHotspot.slideName))
                {
                    // Duplicate slide names get the slide id appended, so each name, and so each
                    // view, stays unique within this run.
                    slideEntityReferencedByHotspot.slideName = $"{slideEntityReferencedByHotspot.slideName} ({slideEntityReferencedByHotspot.sId})";
                }
                // create a nice target view for this point to jump to
                View3D new3dView = New3dRoomExtensions.getViewByName(uidoc, slideEntityReferencedByHotspot.slideName);
                // An existing view of the same name is reused, so running again doesn't duplicate
                // views.
                if (new3dView == null)
                {
                    new3dView = New3dRoomExtensions.new3dView(uidoc.Document, hotspotPosition, slideEntityReferencedByHotspot.slideName, userSettings, false);
                }

                // Each view is linked to its slide id whether it was new or reused.
                HbRevitAppManager.instance().AddElementToViewToSlideIdMappingDictionary(new3dView, slideEntityReferencedByHotspot.sId);
            }

            trans.Commit();
        }
      }
    }

    public String GetName()
    {
      return "Show point on screen";
    }
  }
}
