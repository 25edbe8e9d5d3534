/*
 * End-of-round window showing the score; it pops in with a scale tween, and its button hides it
 * and asks MiniGameCore to restart.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGame
{
	public class MiniGameEndUI : MonoBehaviour
	{
		public Button again;
		public TextMeshProUGUI score;
		public Transform window;

		private void Awake ( ) { again.onClick.AddListener ( OnClickAgain ); }

		private void OnClickAgain ( )
		{
			Show ( false );
			Core.Singleton < MiniGameCore >.instance.RestartGame ( );
		}

		public void SetScore ( int value ) => score.text = value.ToString ( );

		public void Show ( bool show )
		{
			// Does nothing when the window is already in the requested state.
			if ( gameObject.activeSelf == show ) return;
			gameObject.SetActive ( show );
			if ( show )
			{
				float time   = .3f;
				float scale = .3f;
				// Starts at 0.3 scale and overshoots to full size in 0.3 s.
				window.localScale = new Vector3 ( scale , scale , 1 );
				window.DOScale ( 1 , time ).SetEase ( Ease.OutBack ).OnComplete ( ( ) => { } );
			}
			else
			{
				float time = .3f;
				window.DOScale ( 0 , time ).SetEase ( Ease.InBack ).OnComplete ( ( ) => { } );
			}
		}
	}
}
