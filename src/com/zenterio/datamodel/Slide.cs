using System.Collections.Generic;

namespace com.zenterio.datamodel
{
	/// <summary>
	/// A slide of the uploader's project: a 360 view (its cube faces), a location marker, or a floorplan with hotspots
	/// that point at the slides it links to.
	/// </summary>
	public class Slide
	{
		public const string TYPE_360 = "360";
		public const string TYPE_LOCATION_MARKER = "locationMarker";
		public const string TYPE_FLOORPLAN = "floorplan";

		public long sId;
		public string slideName;
		public string slideType;
		public List<string> images;
		public FloorplanDetails floorplanDetails;
		public List<Slide> linkedSlides;

		public Slide()
		{
		}

		public Slide(string name)
		{
			slideName = name;
			sId = HbExtensions.generateGuid();
		}

		public static Slide new360Slide(string name, List<string> images)
		{
			return new Slide(name) { slideType = TYPE_360, images = images };
		}

		public static Slide newLocationMarkerSlide(string name)
		{
			return new Slide(name) { slideType = TYPE_LOCATION_MARKER };
		}

		public static Slide newFloorplanSlide(string name, string floorplanImage, int width, int height)
		{
			return new Slide(name)
			{
				slideType = TYPE_FLOORPLAN,
				floorplanDetails = new FloorplanDetails { image = floorplanImage, width = width, height = height },
				linkedSlides = new List<Slide>()
			};
		}

		/// <summary>
		/// The slide with that id among the floorplan slide and the slides it links to; null when none has it.
		/// </summary>
		public static Slide getSlideForId(Slide floorplanSlide, long sId)
		{
			if (floorplanSlide.sId == sId)
				return floorplanSlide;
			return floorplanSlide.linkedSlides?.Find(s => s.sId == sId);
		}
	}

	public class FloorplanDetails
	{
		public string image;
		public int width;
		public int height;
		public List<FloorplanItem> hotspotsV2 = new List<FloorplanItem>();
	}

	/// <summary>
	/// A hotspot: x and y are fractions (0 to 1) of the floorplan, sId the slide it points to.
	/// </summary>
	public class FloorplanItem
	{
		public double x;
		public double y;
		public long sId;
	}
}
