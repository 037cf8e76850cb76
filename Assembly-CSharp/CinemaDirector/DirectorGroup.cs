using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Root TrackGroup used to contain and control the flow of a timeline.
	/// </summary>
	[TrackGroupAttribute("Director Group", TimelineTrackGenre.GlobalTrack)]
	public sealed class DirectorGroup : TrackGroup
	{
	}
}
