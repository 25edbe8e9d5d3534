/*
 * A poolable message carrying a status, text, payload and callback. Complete marks it a success
 * and runs the callback. MsgHelper.Send completes the message straight away and does not use its
 * id argument.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode
{
    public class MsgData : IPoolObject, IPoolReset
    {
        public int id;
        public MsgStatus status;
        public string message;
        public MsgData() { }
        public MsgData(MsgStatus status) => this.status = status;
        public MsgData(MsgStatus status, string message)
        {
            this.status = status;
            this.message = message;
        }

        public object payload;

        public Action<MsgData> callback;

        /// <summary>
        /// A write-only setter: each assignment appends another handler, which fires only while
        /// status is Success, and handlers build up until PoolReset clears callback.
        /// </summary>
        public Action<MsgData> OnSuccess
        {
            set => callback += data =>
            {
                if (status == MsgStatus.Success)
                {
                    value.Invoke(this);
                }
            };
        }

        public void Complete()
        {
            status = MsgStatus.Success;
            callback?.Invoke(this);
        }
        
        #region pool
        public void PoolReset(bool init, int index)
        {
            status = MsgStatus.None;
            payload = null;
            message = null;
            callback = null;
        }

        /// <summary>
        /// A new or reset message counts as active until Complete changes its status.
        /// </summary>
        public bool IsActive() => status == MsgStatus.None;

        public void SetActive(bool value)
        {
            
        }
        #endregion
    }

    public class MsgPool : ObjectPool<MsgData>
    {
        public MsgPool(int capacity) : base(capacity) { }
    }

    public static class MsgHelper
    {
        public static void Send(int id, MsgData data)
        {
            data.Complete();
        }
        
        public static void Send(int id, Action<MsgData> onSuccess)
        {
            Send(id, new MsgData { OnSuccess = onSuccess });
        }

        public static void Send(string id, Action<MsgData> onSuccess)
        {
            // The string is turned into an int with GetHashCode before being passed on.
            Send(id.GetHashCode(), onSuccess);
        }
    }
}
