/*
 * Marks a track group class with an editor label and the track genres it accepts. The constructor
 * copies the genres into a list, and AllowedTrackGenres returns a fresh array on every read.
 */
using System;
using System.Collections.Generic;

namespace CinemaDirector
{
	/// <summary>
	/// An attribute used to identify how TrackGroups will be displayed in the editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TrackGroupAttribute : Attribute
	{
		private string label;
		private List<TimelineTrackGenre> trackGenres = new List<TimelineTrackGenre>();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CinemaDirector.TrackGroupAttribute"/> class.
		/// </summary>
		/// <param name="label">The text that will appear in the editor.</param>
		/// <param name="TrackGenres">The different types of tracks this group allows in the editor.</param>
		public TrackGroupAttribute(string label, params TimelineTrackGenre[] TrackGenres)
		{
			this.label = label;
			// When no genres are passed, params yields an empty array, so the list stays empty
			// rather than null.
			trackGenres.AddRange(TrackGenres);
		}
		
		/// <summary>
		/// The label.
		/// </summary>
		/// <value>
		/// The text that will appear in the editor.
		/// </value>
		public string Label
		{
			get { return this.label; }
		}
		
		/// <summary>
		/// Gets the track genres.
		/// </summary>
		/// <value>
		/// The allowed track genres.
		/// </value>
		public TimelineTrackGenre[] AllowedTrackGenres
		{
			// Each call builds a new array, so callers cannot change the stored list through it.
			get { return this.trackGenres.ToArray(); }
		}
	}
}
