// Stand-in for Cinemachine's virtual cameras: ICinemachineCamera, CinemachineVirtualCameraBase, CinemachineVirtualCamera, LensSettings, CameraState, CinemachineCore.Stage.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }

        CameraState State { get; }
    }

    public struct LensSettings
    {
        public float OrthographicSize;
        public float FarClipPlane;

        public static LensSettings Default => new LensSettings { OrthographicSize = 10f, FarClipPlane = 5000f };
    }

    /// <summary>Where a virtual camera puts the real camera.</summary>
    public struct CameraState
    {
        public Vector3 FinalPosition;
    }

    public static class CinemachineCore
    {
        /// <summary>The step of the camera pipeline that a component fills; one component per step.</summary>
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    /// <summary>A virtual camera: enabled ones are live, and the brain follows the one enabled last.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCameraBase> s_Live = new List<CinemachineVirtualCameraBase>();

        [System.NonSerialized] private List<CinemachineExtension> m_Extensions = new List<CinemachineExtension>();

        public string Name => name;

        public abstract CameraState State { get; }

        public abstract Transform Follow { get; set; }

        public abstract Transform LookAt { get; set; }

        public void AddExtension(CinemachineExtension extension)
        {
            if (!m_Extensions.Contains(extension)) m_Extensions.Add(extension);
        }

        public void RemoveExtension(CinemachineExtension extension) => m_Extensions.Remove(extension);

        protected virtual void OnEnable()
        {
            s_Live.Remove(this);
            s_Live.Add(this);
        }

        protected virtual void OnDisable() => s_Live.Remove(this);
    }

    /// <summary>
    /// Keeps what is set on it. Its state is at its Follow target plus the body component's offset (a transposer's), or at its
    /// own transform without a target or body. The pipeline components live on a child object "cm".
    /// </summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
        [SerializeField] private Transform m_Follow;
        [SerializeField] private Transform m_LookAt;

        public override Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public override Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        public override CameraState State
        {
            get
            {
                var body = FindComponent(CinemachineCore.Stage.Body);
                var position = m_Follow != null && body != null ? body.PositionFor(m_Follow) : transform.position;
                return new CameraState { FinalPosition = position };
            }
        }

        /// <summary>Adds the component in place of the one for the same stage.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var pipeline = transform.Find("cm");
            if (pipeline == null)
            {
                pipeline = new GameObject("cm").transform;
                pipeline.SetParent(transform, false);
            }
            var added = pipeline.gameObject.AddComponent<T>();
            foreach (var old in pipeline.GetComponents<CinemachineComponentBase>())
            {
                if (old != added && old.Stage == added.Stage) DestroyImmediate(old);
            }
            return added;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var pipeline = transform.Find("cm");
            return pipeline == null ? null : pipeline.GetComponent<T>();
        }

        private CinemachineComponentBase FindComponent(CinemachineCore.Stage stage)
        {
            var pipeline = transform.Find("cm");
            if (pipeline == null) return null;
            foreach (var c in pipeline.GetComponents<CinemachineComponentBase>())
            {
                if (c.Stage == stage) return c;
            }
            return null;
        }
    }
}
