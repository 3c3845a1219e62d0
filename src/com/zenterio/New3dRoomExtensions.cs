/*
 * Creates perspective 3D views at a given model point and names them from a prefix. new3dView runs
 * a fixed sequence: create the view, set camera aspect ratio and field of view, name it, orient it
 * at the point looking along +Z, set rendering quality, optionally offset the far clip plane, then
 * try to disable far clipping. Naming either takes the prefix verbatim or appends a counter until
 * setNameV2 accepts a name. getViewByName finds an existing view by exact name so callers can
 * reuse it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using com.zenterio.datamodel;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

/**
* Generates a new 3d view.
*
* When creating a 3D view-point, it has to be inside the borders of the current view-point that the user is currently locating at.
*/

namespace com.zenterio
{
  public static class New3dRoomExtensions
  {
    public const string ROOM_PREFIX = "HB-Scene ";


    /**
     * This method creates a 3d view at the given vector position and sets it's name to the "new 3d view name" according to the source views name and the cubemap panorama view name.
     */
    public static View3D new3dView(this Document self, XYZ posThatUserClicked, HbExporterSettings userSettings)
    {
      // For an active view named "Level 1 (A)" the prefix becomes "(Level1A) HB-Scene ", because
      // spaces and brackets are stripped.
      string viewPrefix = "(" + removeSpecialChars(self.ActiveView.Name)+") "+ ROOM_PREFIX;
      return new3dView(self, posThatUserClicked, viewPrefix, userSettings);
    }

    public static View3D new3dView(this Document self, XYZ posToAddViewAt, string roomPrefix, HbExporterSettings userSettings, bool useRandomNumber = true)
    {
      View3D new3dView = self.newPerspective3dView();

      new3dView.setDefaultCameraAspectRatioAndFov();
      if (useRandomNumber)
      {
        calcViewName(new3dView, roomPrefix);
      }
      else
      {
        new3dView.setNameV2(roomPrefix);
      }

      initViewOrientation(new3dView, posToAddViewAt);

      new3dView.setDefaultRenderingQuality();
      // The far clip offset is applied only when the user enabled that setting.
      if (userSettings.isFarClipOffsetValueCheckboxChecked)
      {
        new3dView.setFarClipPlaneDistanceOffset(userSettings.farClipOffsetValue);
      }

      try
      {
        // Any exception from disabling far clipping is swallowed so the view is still returned.
        new3dView.setFarClipPlaneEnabled(false);
      } catch (Exception)
      {
      }

      return new3dView;
    }

    static string removeSpecialChars(string str)
    {
      // Removes every run of characters other than ASCII letters, digits, underscore and dot.
      return Regex.Replace(str, @"[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled);
    }

    public static void calcViewName(this View3D self, string prefix)
    {
      int MAX_VIEWS_TO_CREATE = 5000;

      // The count of views already starting with prefix is re-read on each try and added to i;
      // with 3 such views the first candidate is prefix + "4", then "5", until setNameV2 returns
      // true. If no candidate is accepted within 4999 tries, the method returns without an error.
      for (int i = 1; i < MAX_VIEWS_TO_CREATE; i++)
      {
        var relativeIndex = i + getCountOfExistingHbViews(self.Document, prefix);
        var possibleNewName = prefix + relativeIndex.ToString();
        var ret = self.setNameV2(possibleNewName);
        if (ret)
        {
          return;
        }
      }
    }

    public static View3D getViewByName(this UIDocument uiDoc, String slideName)
    {
      var views = uiDoc.Document.getAll<View3D>().Filter(v => v.Name == slideName);
      if (!views.isNullOrEmpty())
      {
        // Single throws if more than one 3D view has this exact name.
        return views.Single();
      }
      return null;
    }
    
    [Conditional("DEBUG")]
    static void assertThatNewChildViewIsInsideItsParentView(View3D childView, View parentView)
    {
      var childPosition = childView.getCamPosition();
      var parentCropBox = parentView.CropBoxV2();
      var relativePosOfChildWithinParentView = parentView.calcRelativePosOfChild(childView);
    }
    
    static int getCountOfExistingHbViews(Document self, string hbViewsNamePrefix)
    {
      return self.getAll<View3D>()
                 .Filter(x => x.Name.StartsWith(hbViewsNamePrefix)).Count();
    }

    static void initViewOrientation(View3D self, XYZ posWhereToPlaceNewView)
    {
      // The up vector is perpendicular to the +Z eye direction, so the camera sits at the given
      // point looking straight up.
      var eyeDirection = new XYZ(0, 0, 1); 
      XYZ upDirection = new XYZ(0, 0.1f, 0);
      
      ViewOrientation3D eyeOrientation = new ViewOrientation3D(posWhereToPlaceNewView, eyeDirection,upDirection);
      self.SetOrientation(eyeOrientation);
    }

    
  }
}
