/*
 * Draws a five-axis radar chart of an operator's stats onto the CanvasRenderer of the child named
 * "radarMesh". UpdateStatsVisual builds a fresh mesh with a centre vertex and five tips set 72°
 * apart, clockwise from straight up. Each tip is pushed out by radarChartSize times the stat's
 * normalized amount, and the tips are joined by a fan of triangles. The material is then tinted
 * with the colour listed for the operator's quality. Data must be set before UpdateStatsVisual is
 * called.
 */
using System.Linq;
using Config;
using Core;
using GameCode.Data;
using SDK;
using UnityEngine;

namespace GameCode.UI
{
    public class UIStatsRadarChart : MonoBehaviour
    {
        /// <summary>
        /// The distance to a tip is this size times the normalized stat, so a value of 0.5 puts the
        /// tip 72.5 units out.
        /// </summary>
        [SerializeField] private float radarChartSize = 145f;

        [SerializeField]
        private Material radarMaterial;
        [SerializeField]
        private Texture2D radarTexture2D;

        [SerializeField] private QualityColor[] qualityColor;

        public OperatorData Data { get; set; }
        
        private CanvasRenderer _radarMeshCanvasRenderer;


        private void Awake()
        {
            _radarMeshCanvasRenderer = transform.Find("radarMesh").GetComponent<CanvasRenderer>();
        }

        private void Start()
        {
        }

        private Color GetQualityColor()
        {
            // The first entry whose quality matches is used, and white when none matches.
            return qualityColor.FirstOrDefault(c => c.quality == Data.quality)?.color ?? Color.white;
        }
        public void UpdateStatsVisual()
        {
            var mesh = new Mesh();

            var vertices = new Vector3[6];
            var uv = new Vector2[6];
            var triangles = new int[15];

            // 360 / 5 = 72 degrees between neighbouring axes.
            var angleIncrement = 360f / 5;
            //Center
            vertices[0] = Vector3.zero;
            
            //Stats
            int i = 1;
            // A negative Z rotation turns clockwise, so Finance points straight up, Efficiency
            // sits at 72°, Iq at 144°, Strategy at 216° and Manage at 288°.
            var att = Quaternion.Euler(0,0, -angleIncrement * 0) * Vector3.up * (radarChartSize * Data.GetStatsAmountNormalized(OpStatsType.Finance));
            // The post-increments give a through e the indices 1 to 5 in axis order, leaving 0 for
            // the centre.
            int a = i++;
            var agi = Quaternion.Euler(0,0, -angleIncrement * 1) * Vector3.up * (radarChartSize * Data.GetStatsAmountNormalized(OpStatsType.Efficiency));
            int b = i++;
            var intel = Quaternion.Euler(0,0, -angleIncrement * 2) * Vector3.up * (radarChartSize * Data.GetStatsAmountNormalized(OpStatsType.Iq));
            int c = i++;
            var hp = Quaternion.Euler(0,0, -angleIncrement * 3) * Vector3.up * (radarChartSize * Data.GetStatsAmountNormalized(OpStatsType.Strategy));
            int d = i++;
            var luk = Quaternion.Euler(0,0, -angleIncrement * 4) * Vector3.up * (radarChartSize * Data.GetStatsAmountNormalized(OpStatsType.Manage));
            int e = i++;

            vertices[0] = Vector3.zero;
            vertices[a] = att;
            vertices[b] = agi;
            vertices[c] = intel;
            vertices[d] = hp;
            vertices[e] = luk;

            // UVs run from (0,0) at the centre to (1,1) at every tip.
            uv[0] = Vector2.zero;
            uv[a] = Vector2.one;
            uv[b] = Vector2.one;
            uv[c] = Vector2.one;
            uv[d] = Vector2.one;
            uv[e] = Vector2.one;

            // Five triangles fan out from the centre vertex; the last one closes the shape by
            // joining Manage back to Finance, which is why there are 15 indices.
            int j = 0;
            triangles[j++] = 0;
            triangles[j++] = a;
            triangles[j++] = b;
            
            triangles[j++] = 0;
            triangles[j++] = b;
            triangles[j++] = c;
            
            triangles[j++] = 0;
            triangles[j++] = c;
            triangles[j++] = d;
            
            triangles[j++] = 0;
            triangles[j++] = d;
            triangles[j++] = e;
            
            triangles[j++] = 0;
            triangles[j++] = e;
            triangles[j] = a;

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            _radarMeshCanvasRenderer.SetMesh(mesh);

            // The colour is applied to the material before it is handed to the renderer with the
            // texture.
            radarMaterial.color = GetQualityColor();
            _radarMeshCanvasRenderer.SetMaterial(radarMaterial, radarTexture2D);
        }
    }

    /// <summary>
    /// A quality-to-colour pair, serialized so the table can be filled in the inspector.
    /// </summary>
    [System.Serializable]
    public class QualityColor
    {
        public int quality;
        public Color color;
    }
}
