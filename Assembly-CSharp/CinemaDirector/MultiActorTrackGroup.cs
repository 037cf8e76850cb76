/*
 * Holds the list of Transforms that the tracks of a multi-actor group work on. The list is
 * serialized and starts empty rather than null, and the setter replaces it whole.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Track group used to group ActorTracks around multiple transforms.
	/// </summary>
	[TrackGroupAttribute("MultiActor Track Group", TimelineTrackGenre.MultiActorTrack)]
	public class MultiActorTrackGroup : TrackGroup
	{
		[SerializeField]
		private List<Transform> actors = new List<Transform>();
		/// <summary>
		/// List of actors on which this group of track operates.
		/// </summary>
		public List<Transform> Actors
		{
			get { return this.actors;}
			set { this.actors = value;}
		}
	}
}
