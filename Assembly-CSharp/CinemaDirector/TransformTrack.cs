using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Actor track used to affect transform based items. Operators on the actor of this track's ActorTrackGroup by default.
	/// </summary>
	[TimelineTrackAttribute("Transform Track", TimelineTrackGenre.CharacterTrack, new CutsceneItemGenre[] { CutsceneItemGenre.TransformItem })]
	public class TransformTrack : ActorItemTrack
	{
	}
}
