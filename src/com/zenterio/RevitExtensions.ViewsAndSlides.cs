/*
 * Extends Revit documents, views and display styles with helpers that switch and close view
 * windows, add a work plane to a view, locate points inside a view's crop box and build Slide
 * objects named after a view. calcRelativePosOfChild takes a 3D view's camera position and hands
 * it to calcRelativePosOf, which expresses it as fractions of the crop box extents. The slide
 * factories hand the view's name to the Slide data model.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using com.zenterio.datamodel;

namespace com.zenterio
{
    // The newer extensions: views, their relative positions and slides. The older ones stand in RevitExtensions.cs.
    public static partial class RevitExtensions
    {
        public static void setActiveViewV2(this UIDocument self, View viewToShow)
        {
            self.ActiveView = viewToShow;
            // The refresh runs after the assignment so the view just made active is redrawn.
            self.RefreshActiveView();
        }

        // HB-757: Add a predefined SketchPlane to empty ViewPlan views
        public static void createSketchPlaneIfPossible(this Document document, View v)
        {
            try
            {
                // The plane is horizontal, with its normal along Z, and passes through the view's
                // origin.
                Plane plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, v.Origin);
                v.SketchPlane = SketchPlane.Create(v.Document, plane);
                v.ShowActiveWorkPlane();
            }
            catch (Exception)
            {
                // Any exception from creating or showing the work plane ends here as a user
                // message and is not rethrown.
                Log.showUserErrorMessage("Selection mode was not active.\n\n" +
                                         "To activate the selection mode you can:\n\n"+
                                         "- Doubleclick on the floor plan entry in the project browser\n" +
                                         "- Click into the opened floor plan window\n" +
                                         "- Go to 'Add-Ins' -> 'Select' and click on the 'Modify' button");
            }
        }

        public static void closeAllUIExceptActiveView(this UIDocument self)
        {
            var appWindows = self.GetOpenUIViews();
            foreach (UIView appWindow in appWindows)
            {
                // Windows are matched by view id, so every open window not showing the active view
                // is closed and then disposed.
                if (appWindow.ViewId != self.ActiveView.Id)
                {
                    appWindow.Close();
                    appWindow.Dispose();
                }
            }
        }

        public static XYZ calcRelativePosOfChild(this View self, View3D childView3D)
        {
            // The child's camera position is located within this view's crop box.
            return self.calcRelativePosOf(childView3D.getCamPosition());
        }

        
        public static XYZ calcRelativePosOf(this View self, XYZ pos)
        {
            BoundingBoxXYZ scaledBBox = self.CropBoxV2();
            if (self is View3D)
            {
                // For 3D views the point is first mapped into the crop box's own coordinates by
                // the inverse transform, so that it can be compared with Min and Max.
                pos = scaledBBox.Transform.Inverse.OfPoint(pos);
            }
            
            XYZ min = scaledBBox.Min;
            XYZ max = scaledBBox.Max;
            float sizeX = (float) (max.X - min.X);
            float sizeY = (float) (max.Y - min.Y);
            
            // new Slide as it is needed for GoTo pos
            float newSlidePosX = max.X == min.X ? 0.0f : (float)((pos.X - min.X) / sizeX);
            // Each axis becomes a fraction of the box extent: with Min.X 0, Max.X 10 and pos.X 2.5
            // the result is 0.25. Points outside the box give values below 0 or above 1, and a
            // zero-width axis gives 0 instead of a division by zero.
            float newSlidePosY = max.Y == min.Y ? 0.0f : (float)((pos.Y - min.Y) / sizeY);
            float newSlidePosZ = max.Z == min.Z ? 0.0f : (float)((pos.Z - min.Z) / (max.Z - min.Z));

            return new XYZ(newSlidePosX, newSlidePosY, newSlidePosZ);
        }

        public static Slide new360Slide(this View3D self, List<string> highResSlices, List<string> lowResSlices)
        {
            return Slide.new360Slide(self.Name, highResSlices);
        }

        public static Slide newLocationMarkerSlide(this View3D self)
        {
            return Slide.newLocationMarkerSlide(self.Name);
        }
        
        /// <summary>
        /// Only the flat colors, hidden line and wireframe styles return true; every other style
        /// returns false.
        /// </summary>
        public static bool canBeUsedForCubemapGeneration(this DisplayStyle displayStyle)
        {
            switch (displayStyle)
            {
                case DisplayStyle.FlatColors:
                    return true;
                case DisplayStyle.HLR:
                    return true;
                case DisplayStyle.Wireframe:
                    return true;
                default:
                    return false;
            }
        }

        public static Slide newFloorplanSlide(this View self, string pathToFloorplanImage)
        {
            // Both 2048 arguments are fixed and do not depend on the view.
            return Slide.newFloorplanSlide(self.Name, pathToFloorplanImage, 2048, 2048);
        }
    }
}
