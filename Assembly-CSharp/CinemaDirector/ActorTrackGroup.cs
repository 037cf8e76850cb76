/*
 * Holds the single Transform that every track in this actor group works on, serialized so it is
 * set in the editor and saved with the scene.
 */
using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Track group used to group ActorTracks around a single transform.
	/// </summary>
	[TrackGroupAttribute("Actor Track Group", TimelineTrackGenre.ActorTrack)]
	public class ActorTrackGroup : TrackGroup
	{
		[SerializeField]
		private Transform actor;
		/// <summary>
		/// Actor on which this group of tracks operates.
		/// </summary>
		public Transform Actor
		{
			get { return this.actor;}
			set { this.actor = value;}
		}
	}
}
