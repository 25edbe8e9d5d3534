/*
 * Holds the data behind red-dot badges. A RedDotTree owns its nodes in a dictionary keyed by id.
 * Each RedDotNode keeps a number, a parent and a children list. A parent's number is recomputed as
 * the sum of its children's numbers, and this continues up the tree while values change. A
 * RedDotLeave is the visible part: an Image created under a UI rect, shown only while the node's
 * number is positive.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode {
    /// <summary>
    /// 父节点的值不应该手动修改
    /// </summary>
    public class RedDotTree {
        /// <summary>
        /// Read only by the duplicate-node log message.
        /// </summary>
        public string treeName;
        public readonly Dictionary<string, RedDotNode> nodes;

        public RedDotTree() {
            nodes = new Dictionary<string, RedDotNode>(Const.Int.Sixteen);
        }

        /// <summary>
        /// Returns the stored node or creates one, so the same id always maps to one node until it
        /// is removed or replaced.
        /// </summary>
        public RedDotNode GetOrAddNode(string nodeId) {
            if (!nodes.TryGetValue(nodeId, out var node)) {
                node = AddNewNodeInternal(nodeId);
            }
            return node;
        } 

        public RedDotNode AddNewNode(string nodeId) {
            // A duplicate id is logged and then overwritten by a fresh node.
            if (nodes.ContainsKey(nodeId)) {
                Dbg.Error("[RedDot]AddNewNodeDuplicated:" + treeName + "," + nodeId);
            }
            return AddNewNodeInternal(nodeId);
        }

        private RedDotNode AddNewNodeInternal(string nodeId) {
            var node = new RedDotNode() {
                id = nodeId
            };
            nodes[nodeId] = node;
            return node;
        }

        /// <summary>
        /// Removes the node from the dictionary, then destroys it with notify, so it leaves its
        /// parent and the parent recomputes its sum.
        /// </summary>
        public void RemoveNode(string nodeId) {
            if (nodes.TryGetValue(nodeId, out var node)) {
                nodes.Remove(nodeId);
                node.Destroy(true);
            }
        }

        public void Destroy() {
            // Destroys every node without notifying parents, since the whole tree is going away.
            foreach (var value in nodes.Values) {
                value.Destroy(false);
            }
            nodes.Clear();
        }
    }
    
    public class RedDotNode {
        public string id;
        public int number;
        public RedDotLeave leave;
        
        public RedDotNode parent;
        public List<RedDotNode> children;

        public RedDotNode() {
            children = new List<RedDotNode>(Const.Int.Eight);
        }
        private int GetChildrenSum() {
            var sum = 0;
            foreach (var childNode in children) {
                sum += childNode.number;
            }
            return sum;
        }
        /// <summary>
        /// Sets this node's own number to its children's sum. Through SetNumber this notifies its
        /// own parent, so changes climb the tree until a value stays the same.
        /// </summary>
        private void NotifyChildNumberChange() {
            SetNumber(GetChildrenSum());
        }
        
        public void AddChild(RedDotNode newChild) {
            children.Union(newChild);
        }
        public void RemoveChild(RedDotNode child) {
            children.Remove(child);
        }
        /// <summary>
        /// The old parent drops this node and recomputes, then the new parent takes it and
        /// recomputes, and only then is the link stored.
        /// </summary>
        public void SetParent(RedDotNode newParentNode) {
            if (parent == newParentNode) {
                return;
            }
            if (parent != null) {
                parent.RemoveChild(this);
                parent.NotifyChildNumberChange();
            }
            if (newParentNode != null) {
                newParentNode.AddChild(this);
                newParentNode.NotifyChildNumberChange();
            }
            parent = newParentNode;
        }
        
        /// <summary>
        /// The badge is updated even when notify is false. The parent is told only when the value
        /// changed, which ends the upward recomputation once a sum stays equal.
        /// </summary>
        public void SetNumber(int value, bool notify = true) {
            var oldValue = number;
            number = value;
            leave?.SetNumber(value);
            if(!notify)
                return;
            if (parent != null && oldValue != value) {
                parent.NotifyChildNumberChange();
            }
        }

        public void AddLeave(Component attach) {
            // Default badge: top edge with offset (4,-4).
            AddLeave(attach, new Vector2(Const.Float.Four, -Const.Float.Four));
        }
        public void AddLeave(Component attach, Vector2 offset) {
            AddLeave(attach.GetComponent<RectTransform>(), RectTransform.Edge.Top, offset);
        }
        public void AddLeave(RectTransform attach, RectTransform.Edge edge = RectTransform.Edge.Top, Vector2 offset = default) {
            // The leave is created once; later calls keep the first attach, edge and offset, and
            // only ensure the icon exists and matches number.
            if (leave == null) {
                leave = new RedDotLeave() { attach = attach, edge = edge, offset = offset };
            }
            leave.AddIcon(ClassSingleton<RedDotSystem>.instance.redDotIcon);
            leave.SetNumber(number);
        }

        public void Destroy(bool notify = false) {
            // With notify, the node detaches through SetParent so its parent recomputes; otherwise
            // the link is simply dropped. The children list is emptied, but each child's parent
            // field is left as it is.
            leave?.Destroy();
            if (notify) {
                SetParent(null);
            } else {
                parent = null;
            }
            children.Clear();
        }
    }
    
    public class RedDotLeave {
        public Vector2 offset;
        public RectTransform.Edge edge;
        public Image icon;
        public RectTransform attach;

        /// <summary>
        /// 添加一个图标
        /// </summary>
        /// <param name="sprite"></param>
        public void AddIcon(Sprite sprite) {
            // The icon is built once, and its position uses the attach rect's size at that moment.
            if (icon == null) {
                var pos = RedDotSystem.GetPos(attach, edge, offset);
                icon = new GameObject().AddComponent<Image>();
                // worldPositionStays false keeps the new object's local layout relative to the
                // attach rect.
                icon.transform.SetParent(attach, false);
                icon.sprite = sprite;
                icon.maskable = true;
                // Not a raycast target, so clicks pass through to the UI beneath the badge.
                icon.raycastTarget = false;
                icon.preserveAspect = true;
                icon.SetNativeSize();
                icon.rectTransform.anchoredPosition = pos;
                icon.GetComponent<CanvasRenderer>().cullTransparentMesh = true;
            }
        }

        /// <summary>
        /// 设置红点显示情况，若数量非正数则隐藏
        /// </summary>
        /// <param name="number"></param>
        public void SetNumber(int number) {
            // Zero or negative numbers hide the icon; before AddIcon there is no icon to toggle.
            if (icon)
                icon.gameObject.SetActive(number > Const.Int.Zero);
        }

        public void Destroy() {
            // Only the icon's GameObject is destroyed; the attach rect is untouched.
            if (icon)
                UnityEngine.Object.Destroy(icon.gameObject);
        }
    }
}
