/*
 * Shows a 3D operator model in UI, and the pool flag decides whether it is hidden and reused or
 * destroyed. Instantiate checks a static per-path cache when pooling. Otherwise it starts an
 * asynchronous address load whose callback applies only if its handle is still the current one.
 * OnOperatorModel hands the object to the base, caches it, and requests the matching texture. The
 * model is hidden until that texture arrives for the still-current path.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;
using UnityEngine;

namespace GameCode.UI
{
	[Serializable]
	public class UIModel3DOperator : UIModel3D
	{
		public bool pool = true;

		[NonSerialized]
		public AsyncAddressGameObject addressGameObject;
		/// <summary>
		/// Shared by all instances and keyed by the full path; entries are written only when pool
		/// is true.
		/// </summary>
		private static readonly Dictionary<string, GameObject> _modelCache = new Dictionary<string, GameObject>();
		private string _fullPath;

		protected static GameObject FindCache(string address)
		{
			_modelCache.TryGetValue(address, out var value);
			return value;
		}

		private string ParseModelAddress(string source)
		{
			// Only the text before the first '-' picks the asset, so "A-2" and "A-3" load the same
			// model, while the cache and the texture still use the full path.
			string target = source.Split('-')[0];
			return AssetHelper.OperatorModel(target);
		}

		public override void UnSpawn()
		{
			if (pool)
			{
				Inactive();
			}
			else
			{
				Destroy();
			}
		}

		public void Inactive()
		{
			Clear();
			Show(false);
		}

		private bool IsDifferent(string address)
		{
			if (_fullPath != null)
			{
				return _fullPath != address;
			}
			return false;
		}

		public void Instantiate(string path)
		{
			// A new path drops the old handle, destroying it only when not pooling, so the null
			// check below starts a fresh load; a repeated path with a live handle just
			// reactivates, unless a pooled cache hit returns first.
			if (_fullPath != path)
			{
				if (!pool && addressGameObject != null)
				{
					addressGameObject.Destroy();
				}
				addressGameObject = null;
				_fullPath = path;
			}
			if (pool)
			{
				GameObject gameObject = FindCache(path);
				if (gameObject != null)
				{
					OnOperatorModel(gameObject, path);
					return;
				}
			}
			if (addressGameObject == null)
			{
				string addressPath = ParseModelAddress(path);
				AsyncAddressGameObject handle = new AsyncAddressGameObject(addressPath);
				addressGameObject = handle;
				handle.Instantiate(null).OnSuccess(delegate(GameObject o)
				{
					if (handle == addressGameObject)
					{
						OnOperatorModel(o, path);
					}
					else if (handle)
					{
						// A stale model still held (a pooled one) is neither shown nor cached, so
						// it is released here.
						handle.Destroy();
					}
				});
			}
			else
			{
				SetActive(active: true);
			}
		}

		private void OnOperatorModel(GameObject gameObject, string address)
		{
			OnModelCreated(gameObject);
			if (pool)
			{
				_modelCache[address] = gameObject;
			}
			SetModelTexture(address);
		}

		private void SetModelTexture(string address)
		{
			Show(false);
			string path = AssetHelper.OperatorTexture(address);
			ClassSingleton<AssetManager>.instance.GetAsync(path, delegate(Texture texture)
			{
				// Drops textures that arrive after the material is gone or after another path was
				// requested.
				if (material == null || _fullPath != address)
				{
					return;
				}
				material.SetTexture("_MainTex", texture);
				Show(true);
				UpdateModel();
			});
		}

		public void SetActive(bool active)
		{
			if (addressGameObject != null)
			{
				addressGameObject.InvokeOnExist(delegate
				{
					if (active)
					{
						Reset();
					}
					Show(active);
				});
			}
			else if ((bool)ModelGo)
			{
				if (active)
				{
					Reset();
				}
				Show(active);
			}
		}

		protected override void OnDestroy()
		{
			// A model loaded through a handle is released through that handle, with ModelGo
			// cleared, instead of through the base destroy.
			if (addressGameObject != null)
			{
				addressGameObject.Destroy();
				addressGameObject = null;
				ModelGo = null;
			}
			else
			{
				base.OnDestroy();
			}
		}

		public override void PlayAnimation(string name = "Idle")
		{
			if (addressGameObject == null)
			{
				if ((bool)ModelGo)
				{
					ModelGo.GetComponent<Animator>().Play(name);
				}
			}
			else
			{
				addressGameObject.InvokeOnExist(delegate(GameObject o)
				{
					o.GetComponent<Animator>().Play(name);
				});
			}
		}

		public void PlayAction()
		{
			PlayAnimation("Action1");
		}
	}
}
