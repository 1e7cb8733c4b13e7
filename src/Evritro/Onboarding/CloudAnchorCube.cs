/*
 * Shows gaze progress on a cube. On each progress event the progress clip is posed at that
 * fraction through Play, Sample and Stop without playing on, and the filled clip plays once
 * progress reaches 1.
 */
using UnityEngine;

namespace Evritro.Onboarding
{
	public class CloudAnchorCube : MonoBehaviour
	{
		[SerializeField]
		private Temple.GameEvents.GameEventFloat _onGazeProgress;

		[SerializeField]
		private Animation _animation;

		[SerializeField]
		private AnimationClip _progressClip;

		[SerializeField]
		private AnimationClip _filledClip;

		private const string ProgressName = "Progress";
		private const string FilledName = "Filled";

		void Start()
		{
			_onGazeProgress.AddAction(this, OnSyncProgression);

			_animation.AddClip(_progressClip, ProgressName);
			_animation.AddClip(_filledClip, FilledName);
		}

		private void OnDestroy()
		{
			_onGazeProgress.RemoveAction(this, OnSyncProgression);
		}

		void OnSyncProgression(Object sender, float progression)
		{
			AnimationState state = _animation[ProgressName];
			state.normalizedTime = progression;

			_animation.Play(ProgressName);
			_animation.Sample();
			// Stopping right after Sample keeps the sampled pose and keeps the clip from advancing
			// on its own.
			_animation.Stop();

			if (progression >= 1.0f)
			{
				_animation.Play(FilledName);
			}
		}
	}

}
