/*
 * Serializable settings chosen by id: a daily earning cap and a multiplier applied to external
 * earnings.
 */
using System;
using Core;

namespace MiniGame
{
	[ Serializable ]
	public class Config
	{
		public int id;
		public float maxEarn;
		public float earn;
	}
}
