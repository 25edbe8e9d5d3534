/*
 * Draws a 3D skinned model inside UI. Every UpdateModel bakes the SkinnedMeshRenderer's current
 * pose into one reused Mesh and gives it, with the model's material, to a CanvasRenderer.
 * OnModelCreated lines up the renderer's transform, prepares the material, colour and stencil,
 * then shows the model and plays an animation. Show toggles the model and renderer together. Clear
 * drops the mesh, material and colour, and Destroy also destroys the model object.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode.UI
{
    [Serializable]
    public class UIModel3D
    {
        public CanvasRenderer renderer;
        public Shader customShader;
        public bool maskable = true;
        public string animationName;
        private Mesh _modelMesh;
        private SkinnedMeshRenderer _skinnedMesh;
        protected Material material;
        public GameObject ModelGo { get; set; }
        protected Color? Color { get; set; }

        public void OnModelCreated(GameObject model)
        {
            ModelGo = model;
            var rendTransform = renderer.transform;
            
            Vector3 localPos = rendTransform.localPosition;
            // Only the renderer's z is zeroed, so its x and y placement in the layout are kept.
            rendTransform.localPosition = new Vector3(localPos.x, localPos.y, 0);
            
            rendTransform.localScale = new Vector3(scale, scale, scale);
            rendTransform.localRotation = Quaternion.Euler(rotation);
            // The source model object is moved to (-1000, -1000, 0); only its baked mesh appears
            // in the UI.
            model.transform.position = new Vector3(-1000, -1000, 0);
            
            _skinnedMesh = model.GetComponentInChildren<SkinnedMeshRenderer>();
            
            if (_skinnedMesh)
            {
                SetupMaterial();
                SetColor(Color);
                Maskable();
            }
            else
            {
                // ModelGo has already been assigned when this throws, so a later Destroy still
                // removes that object.
                throw Dbg.Exception(this, "SkinnedMeshRenderer Missing");
            }
            
            Show(true);
            if (!string.IsNullOrEmpty(animationName))
            {
                PlayAnimation(animationName);
            }
            UpdateModel();
        }

        private void SetupMaterial()
        {
            // Reading .material gives this renderer its own material instance. With a custom
            // shader, a new material is made that copies only _MainTex from it.
            material = _skinnedMesh.material;
            if (customShader && material.shader != customShader)
            {
                Material customMat = new Material(customShader);
                customMat.SetTexture("_MainTex", material.mainTexture);
                material = customMat;
            }
        }

        public void UpdateModel()
        {
            if (!_active)
                return;
            // Baking is skipped while hidden, without a skinned mesh, or when the CanvasRenderer
            // is culled.
            if (_skinnedMesh && !renderer.cull)
            {
                if (_modelMesh == null)
                {
                    _modelMesh = new Mesh();
                }

                _skinnedMesh.BakeMesh(_modelMesh);
                renderer.SetMesh((_modelMesh));
                renderer.SetMaterial(material, material.mainTexture);
            }
        }

        public void Maskable()
        {
            // The stencil test is always Equal. The reference is 1 when maskable and 0 when not.
            material.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
            material.SetFloat("_Stencil", maskable ? 1 : 0);
        }

        public void SetColor(Color? c)
        {
            // Null falls back to the serialized color. The value is stored even without a
            // material, so OnModelCreated can apply it later through SetColor(Color).
            Color = c ?? color;
            if (material)
            {
                material?.SetColor("_Color", Color.Value);
            }
        }

        public void Reset()
        {
            SetColor(color);
        }


        public virtual void UnSpawn()
        {
            Destroy();
        }

        public void Destroy()
        {
            Clear();
            OnDestroy();
        }
        
        public void Clear()
        {
            renderer.Clear();
            _skinnedMesh = null;
            _modelMesh = null;
            material = null;
            Color = null;
        }

        protected virtual void OnDestroy()
        {
            if (ModelGo)
            {
                UnityEngine.Object.Destroy(ModelGo);
                ModelGo = null;
            }
        }

        private bool _active = true;

        public void Show(bool show)
        {
            // Repeated calls with the same value do nothing. _active starts true, so the
            // Show(true) in OnModelCreated only matters after the model was hidden.
            if (_active == show)
                return;
            _active = show;

            if (ModelGo)
            {
                Utility.SetActiveIf(ModelGo, show);
            }

            if (renderer)
            {
                if (!show)
                {
                    renderer.Clear();
                }
                Utility.SetActiveIf(renderer.gameObject, show);
            }
        }

        public void Show(GameObject gameObject)
        {
            // The same object is only re-shown; any other object goes through the full setup
            // again.
            if (ModelGo == gameObject)
            {
                Show(true);
                return;
            }

            
            OnModelCreated(gameObject);
        }

        public virtual void PlayAnimation(string name = "Idle")
        {
            if (ModelGo)
            {
                // The Animator must be on the model's root object, since GetComponent does not
                // search children.
                var animator = ModelGo.GetComponent<Animator>();
                animator.Play(name);
            }
        }

        /// <summary>
        /// Being non-serialized, the rotation always starts at (-72.5, 0, -120), whatever the
        /// inspector shows.
        /// </summary>
        [NonSerialized]
        public Vector3 rotation = new Vector3(-72.5f, 0f, -120f);

        public float scale = 380f;
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
