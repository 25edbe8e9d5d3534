/*
 * Each listener receives state names from StateMaster through OnChangeState. It runs the enter
 * hook of every data entry whose name matches, in list order, so duplicate names all run. The
 * variant bound to a component resolves its targets in Awake. Before each match test it writes the
 * current target into every entry, so one entry list drives every target in turn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// StateMaster collects changers only from its own GameObject. Requiring it here keeps
    /// listeners reachable.
    /// </summary>
    [RequireComponent(typeof(StateMaster))]
    public abstract class StateListener : MonoBehaviour, IStateChanger
    {
        public abstract void OnChangeState(string state);
    }

    public class StateListener<T> : StateListener where T : class, IStateData, new()
    {
        public List<T> data;

        public override void OnChangeState(string state)
        {
            // An unassigned list makes every state change a no-op.
            if (data == null)
                return;

            foreach (var it in data)
            {
                if (it.IsState(state))
                {
                    it._StateEnter();
                }
            }
        }

        T Find(string stateName)
        {
            if (data == null)
                return default;
            
            foreach (var it in data)
            {
                if (it.IsState(stateName))
                {
                    return it;
                }
            }

            return default;
        }
    }
    
    public class StateListener<TComponent, TData> : StateListener<TData>
        where TComponent : Component
        where TData : class, IStateComponentData<TComponent>, new()
    {
        [SerializeField]
        TComponent[] targets;

        TComponent[] Targets { get; set; }
        
        void Awake()
        {
            // An empty or unassigned array falls back to this GameObject's own TComponent. If
            // there is none, the single slot holds null and the error below is logged.
            if (targets == null || targets.Length == 0)
            {
                Targets = new[] { GetComponent<TComponent>() };
            }
            else
            {
                Targets = targets;
            }

            if (Targets[0] == null)
            {
                Core.Dbg.ErrorO(this, "TargetMissing");
            }
        }
        
        public override void OnChangeState(string state)
        {
            if (data == null)
                return;
            
            // Target is reassigned on every entry before the name test. When the loops finish,
            // each entry's Target is the last element of Targets.
            foreach (var t in Targets)
            {
                foreach (var it in data)
                {
                    it.Target = t;
                    if (it.IsState(state))
                    {
                        it._StateEnter();
                    }
                }
            }
        }

        /// <summary>
        /// 适用于不带参数的单一组件继承, 无默认处理Awake
        /// </summary>
        public class StateComponentData : StateData, IStateComponentData<TComponent>
        {
            /// <summary>
            /// Set by OnChangeState just before the enter hook, so an OnStateEnter override reads
            /// the target being processed.
            /// </summary>
            public TComponent Target { get; set; }
        }
    }
}
