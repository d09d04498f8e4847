/*
 * Game-over screen that offers a rewarded video for continuing the run. OnOpen hides the play UI
 * and lists level, knockouts, combo and game time. WatchGameOverAds shows the video with its
 * handlers attached: a reward clears IsReset, and a video that closes after a reward then closes
 * this dialog. OnClose chooses between resuming the run and starting the main character's alive
 * coroutine.
 */
using UnityEngine;
using Telvelix;
using Telvelix.Dialog;
using Telvelix.UI;
using Telvelix.Extension;
using System;

public class GameOverDialog : ModelDialog
{
	/// <summary>
	/// Stays true unless a reward arrives; each opening sets it back to true.
	/// </summary>
	private bool IsReset = true;
	protected override void OnCreate ()
	{
	}

	protected override void OnOpen ()
	{
		if(!Game.Instance)
		{
			return;
		}
		IsReset = true;
		TelvelixComponent.SetActive(Game.Instance.actionLayout, false);
		if(Game.Instance.MainCharacter)
		{
			TelvelixComponent.SetActive(Game.Instance.MainCharacter.gameObject, false);
		
			if(ContentText)
			{
				// Four lines in a fixed order: level, knockouts, combo, game time.
				ContentText.text = Game.Instance.MainCharacter.Level.Value.ToString()
					+ "\r\n" + Game.Instance.MainCharacter.Achievement.Knockout.ToString()
						+ "\r\n" + Game.Instance.MainCharacter.Achievement.Combo.ToString()
						+ "\r\n" + Game.Instance.MainCharacter.Achievement.GameTimeString;
			}
		}
	}

	protected override void OnClose ()
	{
		if(!Game.Instance)
		{
			return;
		}
		TelvelixAds.Video.LoadFailed -= WatchGameOverAds_LoadFailed;
		TelvelixAds.Video.Closed -= WatchGameOverAds_Closed;
		TelvelixAds.Video.Rewareded -= WatchGameOverAds_Rewareded;
		TelvelixComponent.SetActive(Game.Instance.actionLayout, true);
		// After a reward, Resume(false) leaves the other characters alone and passes false to the
		// main character's onAlive. Without a reward, only the alive coroutine starts.
		if (!IsReset)
		{
			Game.Instance.Resume(IsReset);
		}
		else
		{
			Game.Instance.MainCharacter.StartAliveCouroutine();
		}
	}

	public void WatchGameOverAds()
	{
		TelvelixComponent.SetActive(Game.Instance.dlgLoading, true); 
		// Handlers are removed before they are added, so tapping again before closing (after a
		// video closed without a reward) keeps one copy of each; OnClose removes them.
		TelvelixAds.Video.LoadFailed -= WatchGameOverAds_LoadFailed;
		TelvelixAds.Video.Closed -= WatchGameOverAds_Closed;
		TelvelixAds.Video.Rewareded -= WatchGameOverAds_Rewareded;
		TelvelixAds.Video.LoadFailed += WatchGameOverAds_LoadFailed;
		TelvelixAds.Video.Closed += WatchGameOverAds_Closed;
		TelvelixAds.Video.Rewareded += WatchGameOverAds_Rewareded;
		TelvelixAds.Video.Show();
	}

	void WatchGameOverAds_Rewareded (object sender, System.EventArgs args)
	{
		IsReset = false;
	}

	void WatchGameOverAds_Closed (object sender, System.EventArgs args)
	{
		TelvelixComponent.SetActive(Game.Instance.dlgLoading, false); 
		// A video closed without a reward leaves the dialog open.
		if (!IsReset)
		{
			Close();
		}
	}

	void WatchGameOverAds_LoadFailed (object sender, string error)
	{
		TelvelixComponent.SetActive(Game.Instance.dlgLoading, false); 
	}
}
