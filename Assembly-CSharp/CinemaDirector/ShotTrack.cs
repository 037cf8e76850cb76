/*
 * Switches between camera-shot actions on a global timeline track and raises begin and end events
 * as playback crosses each action's window from Firetime up to, but not including, Firetime plus
 * Duration. Initialize sets up every action, ends all of them except the one firing at time zero,
 * and triggers that one. UpdateTrack compares the previous and current times against each window,
 * so both forward and backward playback trigger or end actions. SetTime jumps straight to a time:
 * it ends the action that covered the old time and triggers the one that covers the new time. All
 * three share elapsedTime, which always holds the last time seen.
 */
using System;

namespace CinemaDirector
{
	/// <summary>
	/// Global track used to play cameras and actors in shots
	/// </summary>
	[TimelineTrackAttribute("Shot Track", TimelineTrackGenre.GlobalTrack, new CutsceneItemGenre[] { CutsceneItemGenre.CameraShot })]
	public class ShotTrack : TimelineTrack
	{
		public event ShotEndsEventHandler ShotEnds;
		public event ShotBeginsEventHandler ShotBegins;
		
		/// <summary>
		/// Initialazes this track.
		/// </summary>
		public override void Initialize()
		{
			elapsedTime = 0.0f;
			// If several actions have a Firetime of zero, the last one in item order becomes the
			// active shot.
			CinemaGlobalAction ActiveShot = null;
			TimelineItem[] Items = GetTimelineItems();
			for(int i = 0; i < Items.Length; i++)
			{
				CinemaGlobalAction Action = Items[i] as CinemaGlobalAction;
				Action.Initialize();
			}
			for(int i = 0; i < Items.Length; i++)
			{
				CinemaGlobalAction Action = Items[i] as CinemaGlobalAction;
				if(Action.Firetime == 0)
				{
					ActiveShot = Action;
				}
				else
				{
					Action.End();
				}
			}
			if(ActiveShot != null)
			{
				ActiveShot.Trigger();
				if(ShotBegins != null)
				{
					ShotBegins(this, new ShotEventArgs(ActiveShot));
				}
			}
		}
		
		/// <summary>
		/// Processes the track.
		/// </summary>
		/// <param name="time">Current Time.</param>
		/// <param name="deltaTime">Current Delta Time.</param>
		public override void UpdateTrack(float time, float deltaTime)
		{
			float LastElapsed = elapsedTime;
			elapsedTime = time;
			TimelineItem[] Items = GetTimelineItems();
			
			for(int i = 0; i < Items.Length; i++)
			{
				CinemaGlobalAction Action = Items[i] as CinemaGlobalAction;
				float EndTime = Action.Firetime + Action.Duration;
				// Example for a window from 2 to 5: moving from 1.9 to 2.1 triggers here, and
				// moving from 5.2 back to 4.8 triggers in the next branch. Moving from 4.9 to 5.1
				// ends the action, and moving from 2.5 back to 1.5 ends it as well.
				if(LastElapsed < Action.Firetime && elapsedTime >= Action.Firetime && elapsedTime < EndTime) // animation just started
				{
					Action.Trigger();
					if(ShotBegins != null)
					{
						ShotBegins(this, new ShotEventArgs(Action));
					}
				}
				else if(LastElapsed >= EndTime && elapsedTime < EndTime && elapsedTime >= Action.Firetime) // works in reverse going from the end to the start
				{
					Action.Trigger();
					if(ShotBegins != null)
					{
						ShotBegins(this, new ShotEventArgs(Action));
					}
				}
				else if(LastElapsed >= Action.Firetime && LastElapsed < EndTime && elapsedTime >= EndTime ) // animation just ended
				{
					Action.End();
					if(ShotEnds != null)
					{
						ShotEnds(this, new ShotEventArgs(Action));
					}
				}
				else if(LastElapsed > Action.Firetime && LastElapsed < EndTime && elapsedTime < Action.Firetime) // works in reverse going from start to end
				{
					Action.End();
					if(ShotEnds != null)
					{
						ShotEnds(this, new ShotEventArgs(Action));
					}
				}
			}
		}
		
		public override void SetTime(float time)
		{
			CinemaGlobalAction PrevAction = null;
			CinemaGlobalAction NewAction = null;
			TimelineItem[] Items = GetTimelineItems();
			for(int i = 0; i < Items.Length; i++)
			{
				CinemaGlobalAction Action = Items[i] as CinemaGlobalAction;
				float EndTime = Action.Firetime + Action.Duration;
				// Only window membership counts, so a jump that stays inside the same shot fires
				// nothing.
				if(elapsedTime >= Action.Firetime && elapsedTime < EndTime)
				{
					PrevAction = Action;
				}
				if(time >= Action.Firetime && time < EndTime)
				{
					NewAction = Action;
				}
			}
			if(NewAction != PrevAction)
			{
				if(PrevAction != null)
				{
					PrevAction.End();
					if(ShotEnds != null)
					{
						ShotEnds(this, new ShotEventArgs(PrevAction));
					}
				}
				if(NewAction != null)
				{
					NewAction.Trigger();
					if(ShotBegins != null)
					{
						ShotBegins(this, new ShotEventArgs(NewAction));
					}
				}
			}
			// This is stored last because the loop above reads elapsedTime as the old time.
			elapsedTime = time;
		}
	}
}
