/*
 * Keeps named trees of red-dot badge nodes and is the entry point for creating, linking, setting
 * and clearing them. Each tree maps node ids to RedDotNode objects. Setting a child's number makes
 * its parent recompute the sum of its children, so badges higher up reflect those below. The
 * sprite loaded in OnAwake is the icon that AddLeave attaches, and GetPos places it at one corner
 * of the target rect.
 */
using System;
using System.Collections.Generic;
using Config;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode {
    /// <summary>
    /// 红点系统
    /// </summary>
    public class RedDotSystem : ClassGameSystem<RedDotSystem>
    {

        /// <summary>
        /// 红点图标
        /// </summary>
        [NonSerialized]
        public Sprite redDotIcon;

        /// <summary>
        /// 所有红点树
        /// </summary>
        private Dictionary<string, RedDotTree> _redDotTrees;

        /// <summary>
        /// 初始化红点树
        /// </summary>
        protected override void OnAwake() {
            // The trees are created here, so the other methods need OnAwake to have run first.
            _redDotTrees = new Dictionary<string, RedDotTree>(Const.Int.ThirtyTwo);
            redDotIcon = ClassSingleton<AssetManager>.instance.GetSpriteFromAtlas("UIAtlas", "UIAtlas", "RedDot");
        }
    
        /// <summary>
        /// 某个红点树
        /// </summary>
        /// <param name="treeName"></param>
        /// <param name="createIfNot"></param>
        /// <returns></returns>
        public RedDotTree GetOrCreateTree(string treeName, bool createIfNot = true) {
            // With createIfNot false, a missing tree yields null instead of being created;
            // Clear(treeName) relies on that.
            if (!_redDotTrees.TryGetValue(treeName, out var tree)) {
                if (createIfNot) {
                    tree = new RedDotTree();
                    _redDotTrees[treeName] = tree;
                } 
            }
            return tree;
        }
        
        /// <summary>
        /// 获取某红点树节点
        /// </summary>
        /// <param name="treeName"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        private RedDotNode GetOrAddNode(string treeName, string nodeId) {
            return GetOrCreateTree(treeName).GetOrAddNode(nodeId);
        }

        /// <summary>
        /// 访问或创建节点
        /// </summary>
        /// <param name="treeName"></param>
        /// <param name="nodeId"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public RedDotNode AddNode(string treeName, string nodeId, RedDotNode parent = null) {
            // Looks up or creates both the tree and the node. SetParent returns early when the
            // parent is unchanged, so repeated calls are harmless.
            var node = GetOrAddNode(treeName, nodeId);
            if(parent != null)
                node.SetParent(parent);
            return node;
        } 
        
        /// <summary>
        /// 访问或创建新节点
        /// </summary>
        /// <param name="treeName"></param>
        /// <param name="nodeId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public RedDotNode AddNewNode(string treeName, string nodeId, string parentId) {
            // Unlike AddNode, this always builds a fresh node for nodeId, replacing any existing
            // one after logging the duplicate. The parent is looked up or created by id.
            var node = GetOrCreateTree(treeName).AddNewNode(nodeId);
            var parent = GetOrAddNode(treeName, parentId);
            if(parent != null)
                node.SetParent(parent);
            return node;
        } 

        /// <summary>
        /// 访问或创建节点
        /// </summary>
        /// <param name="treeName"></param>
        /// <param name="nodeId"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public RedDotNode AddNode(string treeName, string nodeId, string parentId) {
            var node = GetOrAddNode(treeName, nodeId);
            var parent = GetOrAddNode(treeName, parentId);
            if(parent != null)
                node.SetParent(parent);
            return node;
        } 
        
        /// <summary>
        /// 设置Node的值
        /// </summary>
        public void SetNumber(string treeName, string nodeId, string parentId, int number) {
            var node = GetOrAddNode(treeName, nodeId);
            // An existing parent is kept; parentId is used only for a node that has none yet.
            if(node.parent == null)
                node.SetParent(GetOrAddNode(treeName, parentId));
            node.SetNumber(number);
        }
        /// <summary>
        /// 设置Node的值
        /// </summary>
        public void SetNumber(string treeName, string nodeId, int number) {
            var node = GetOrAddNode(treeName, nodeId);
            node.SetNumber(number);
        }

        /// <summary>
        /// 移除某个节点
        /// </summary>
        /// <param name="treeName"></param>
        /// <param name="nodeId"></param>
        public void RemoveNode(string treeName, string nodeId) {
            GetOrCreateTree(treeName).RemoveNode(nodeId);
        }

        /// <summary>
        /// 清除某个节点
        /// </summary>
        public void Clear(string treeName, string nodeId) {
            // Zeroes the node with notification, so each ancestor recomputes its sum.
            SetNumber(treeName, nodeId, 0);
        }

        /// <summary>
        /// 清除整棵树
        /// </summary>
        public void Clear(string treeName) {
            var tree = GetOrCreateTree(treeName, false);
            if (tree == null)
                return;
            // Every node, parents included, is zeroed without notification, since all sums become
            // zero anyway. Badges still hide, because the leave is updated even when notify is
            // false.
            foreach (var keyValue in tree.nodes) {
                keyValue.Value.SetNumber(0, false);
            }
        }

        /// <summary>
        /// 销毁整棵树
        /// </summary>
        public void DestroyTree(string treeName) {
            // The tree leaves the dictionary before its nodes are destroyed.
            if (_redDotTrees.TryGetValue(treeName, out var tree)) {
                _redDotTrees.Remove(treeName);
                tree.Destroy();
            }
        }

        protected override void OnDestroy() {
            foreach (var pair in _redDotTrees) {
                pair.Value.Destroy();
            }
            _redDotTrees.Clear();
        }

        /// <summary>
        /// 获取红点显示的位置
        /// </summary>
        /// <param name="rectTransform"></param>
        /// <param name="edge"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Vector2 GetPos(RectTransform rectTransform, RectTransform.Edge edge, Vector2 offset) {
            // Offsets use half the rect's size from its centre. For a 100x40 rect, Top gives
            // (-50,20), the upper-left; Right gives (50,20); Bottom gives (50,-20); and Left gives
            // (-50,-20). Offset is added last, so the default (4,-4) moves Top to (-46,16).
            Vector2 ret = Vector2.zero, sizeDelta = rectTransform.sizeDelta / 2;
            switch (edge) {
                case RectTransform.Edge.Top:
                    ret = new Vector2(-sizeDelta.x, sizeDelta.y);
                    break;
                case RectTransform.Edge.Right:
                    ret = sizeDelta;
                    break;
                case RectTransform.Edge.Bottom:
                    ret = new Vector2(sizeDelta.x, -sizeDelta.y);
                    break;
                case RectTransform.Edge.Left:
                    ret = -sizeDelta;
                    break;
            }
            return ret + offset;
        }
    }
}
