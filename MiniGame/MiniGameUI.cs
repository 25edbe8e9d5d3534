/*
 * Drives the mini game's overlay UI: close and intro clicks play a click sound and go to
 * MiniGameCore, the end panel and score text are set from outside, and a +score label floats up on
 * each jump. Start and SetupScreen push the canvas scale, play area size and its offset into
 * MiniGameInputController.
 */
using Core;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiniGame
{
    public class MiniGameUI : Singleton<MiniGameUI>
    {
        public RectTransform screenRect;
        public RawImage screen;

        public Image console;
        public Button close;
        public Button intro;

        public TextMeshProUGUI score;
        public TextMeshProUGUI jumpScore;

        private MiniGameEndUI _gameEnd;
        private Canvas _canvas;

        protected override void OnAwake()
        {
            _canvas = GetComponent<Canvas>();
            // The true argument finds the end panel even while it starts inactive.
            _gameEnd = GetComponentInChildren<MiniGameEndUI>(true);
            close.onClick.AddListener(OnClickClose);
            intro.onClick.AddListener(OnClickIntro);
        }

        private void Start()
        {
            jumpScore.gameObject.SetActive(false);
            MiniGameInputController.instance.Scale = _canvas.scaleFactor;
        }


        /// <summary>
        /// Kept so a new jump or OnDisable can kill the running label tween.
        /// </summary>
        private Tweener _scoreJumper;

        private void OnDisable()
        {
            _scoreJumper?.Kill();
        }

        private void OnClickIntro()
        {
            MiniGameSound.instance.PlayClickFx();
            MiniGameCore.instance.ClickIntro();
        }


        public Vector2 SetupScreen()
        {
            var rect = screenRect.rect;
            var screenSize = new Vector2(rect.width, rect.height);
            // Canvas width in canvas units, e.g. 2160 px at scale 2 gives 1080.
            var pixelRect = _canvas.pixelRect.width / _canvas.scaleFactor;
            // X offset centers the screen rect horizontally: width 900 gives 1080/2 - 900/2 = 90.
            MiniGameInputController.instance.Offset = new Vector2(pixelRect / 2 - screenSize.x / 2, screenRect.anchoredPosition.y);
            MiniGameInputController.instance.ScreenSize = screenSize;
            return screenSize;
        }

        public void ShowEndUI(int endScore)
        {
            _gameEnd.SetScore(endScore);
            _gameEnd.Show(true);
        }

        private void OnClickClose()
        {
            MiniGameSound.instance.PlayClickFx();
            MiniGameCore.instance.ClickClose();
        }

        public void Close()
        {
            _gameEnd.Show(false);
        }

        private void SetScore(int value)
        {
            score.text = value.ToString();
        }

        public void OnSubscribeScore(int value)
        {
            SetScore(value);
        }


        public void JumpScore(Vector2 pos, int value)
        {
            // Killing the prior tween restarts the label from the origin instead of compounding
            // moves.
            _scoreJumper?.Kill();

            jumpScore.transform.localPosition = Vector3.zero;
            jumpScore.text = "+" + value;
            jumpScore.gameObject.SetActive(true);

            _scoreJumper = jumpScore.transform
                .DOLocalMoveY(200, 1.5f)
                .SetEase(Ease.OutSine);
            // Clearing the field on completion keeps OnDisable and the next jump from killing a
            // finished tween.
            _scoreJumper.onComplete += () =>
            {
                _scoreJumper = null;
                jumpScore.gameObject.SetActive(false);
            };
        }
    }
}
