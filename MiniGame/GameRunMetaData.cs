/*
 * Data for one run, created fresh each time GameRun is entered; the score is observable so the UI
 * can follow it.
 */
using UniRx;

namespace MiniGame
{
	public class GameRunMetaData
	{
		//本局开始时间
		public float             startTime;
		//当前局分数
		public IntReactiveProperty score = new IntReactiveProperty();
	}
}
