/*
 * Lets ordinary child Renderers sort inside an NGUI panel by posing as a widget. OnFill emits one
 * invisible quad, so the widget gets a UIDrawCall. The onDrawCallChanged handler installed by Init
 * hides that draw call's mesh and copies each render queue it receives onto the child materials.
 * Unless sharing is requested, Init first swaps child materials for private copies recorded in
 * mCopies; OnDestroy puts the originals back and destroys the copies. Begin and End are the entry
 * points.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIDepthHelper : UIWidget
{
	private static bool sBeginShare;
	private bool isShareMaterial = sBeginShare;
	/// <summary>
	/// Maps each created copy (key) back to the material it was cloned from (value); OnDestroy
	/// depends on this direction to restore and destroy.
	/// </summary>
	private Dictionary<Material, Material> mCopies = new Dictionary<Material, Material>();
	/// <summary>
	/// Only grows: Init adds newly found renderers but never removes any, so destroyed renderers
	/// stay as entries that compare equal to null.
	/// </summary>
	private List<Renderer> renderList = new List<Renderer>();
	private bool mBDirty = true;                // 是否需要更新设置
	public bool isRefreshDrawCall = true;       // 是否可以成立drawcall
	private Vector3 oldPos = Vector3.zero;      // 用于检查位置是否变化
	private Dictionary<Material, int> theSameMatMap = new Dictionary<Material, int>();
	/// <summary>
	/// Last render queue applied; -1 means none, so the next value from a draw call is always
	/// applied.
	/// </summary>
	private int renderQueue = -1;

	[DoNotToLua()]
	public override WidgetType widgetType
	{
		get { return WidgetType.Particle; }
	}

	public override Material material
	{
		get
		{
			// Null until Init has collected at least one renderer.
			if (renderList.Count > 0)
			{
				return renderList[0].sharedMaterial;
			}
			return null;
		}
	}

	void OnEnable()
	{
		base.OnEnable();
		mBDirty = true;
		Init();
	}

	void Init()
	{
		mBDirty = false;
		Transform trans = base.transform;
		// The true argument includes inactive children, and the search also covers this object
		// itself.
		Renderer[] renders = transform.GetComponentsInChildren<Renderer>(true);
		for (int mm = 0, mmMax = renders.Length; mm < mmMax; ++mm)
		{
			Renderer render = renders[mm];
			if (!renderList.Contains(render))
			{
				renderList.Add(render);
			}
		}

		// Each distinct material gets one copy, so two renderers using the same material end up
		// sharing that copy rather than getting one each.
		if (isShareMaterial == false)
		{
			Dictionary<Material, Material> shareMatToMat = new Dictionary<Material, Material>();
			for (int cc = 0; cc < renders.Length; ++cc)
			{
				for (int mm = 0; mm < renders[cc].sharedMaterials.Length; ++mm)
				{
					Material mat = renders[cc].sharedMaterials[mm];
					if (mat != null && !shareMatToMat.ContainsKey(mat))
					{
						Material copy = mat;
						// On a later Init the renderers already hold copies, which are keys of
						// mCopies, so they map to themselves instead of being copied again.
						if (!mCopies.ContainsKey(mat))
						{
							copy = new Material(mat);
							mCopies.Add(copy, mat);
						}
						shareMatToMat.Add(mat, copy);
					}
				}
			}

			for (int cc = 0; cc < renders.Length; ++cc)
			{
				Material[] materials = renders[cc].sharedMaterials;
				for (int mm = 0; mm < materials.Length; ++mm)
				{
					if (materials[mm] != null)
					{
						// The array from sharedMaterials is edited locally; the change reaches the
						// renderer only through the assignment after the loop.
						materials[mm] = shareMatToMat[renders[cc].sharedMaterials[mm]];
					}
				}
				renders[cc].sharedMaterials = materials;
			}
			shareMatToMat.Clear();
			shareMatToMat = null;
		}

		Transform[] transArr = transform.GetComponentsInChildren<Transform>(true);
		if (transArr != null)
		{
			for (int cc = 0; cc < transArr.Length; ++cc)
			{
				// Every descendant, inactive ones included, is put on the layer named UI.
				transArr[cc].gameObject.layer = LayerMask.NameToLayer("UI");
			}
		}

        onDrawCallChanged = delegate (UIDrawCall dc)
        {
            if (dc == null)
            {
                renderQueue = -1;
                return;
            }

            // The draw call built from this widget's invisible quad has its mesh renderer turned
            // off; only its render queue is used, passed on to the children below.
            if (dc.RendererEnable())
            {
                dc.DisableMeshRenderer();
            }
            dc.onRenderQueueChanged = delegate (int rq)
            {
                if (rq != renderQueue)
                {
                    renderQueue = rq;

                    theSameMatMap.Clear();
                    int renderQueueIndex = rq;
                    for (int mm = 0; mm < renderList.Count; ++mm)
                    {
                        if (renderList[mm] == null)
                        {
                            continue;
                        }
                        Material mat = renderList[mm].sharedMaterial;
                        // Shared mode gives each distinct first material its own consecutive queue
                        // starting at rq. With rq 3000 and renderers using A, B, A, A gets 3000
                        // and B gets 3001. The third renderer reuses 3000. Only each renderer's
                        // first material is touched here.
                        if (isShareMaterial)
                        {
                            if (mat == null)
                            {
                                continue;
                            }
                            if (!theSameMatMap.ContainsKey(mat))
                            {
                                renderList[mm].sharedMaterial.renderQueue = renderQueueIndex;
                                theSameMatMap.Add(mat, renderQueueIndex);
                                ++renderQueueIndex;
                            }
                            else
                            {
                                renderList[mm].sharedMaterial.renderQueue = theSameMatMap[mat];
                            }
                        }
                        else
                        {
                            // Non-shared mode puts every material of every renderer on rq itself;
                            // these are the private copies, so the original assets keep their
                            // queue.
                            if (renderList[mm].sharedMaterials != null)
                            {
                                for (int nn = 0; nn < renderList[mm].sharedMaterials.Length; ++nn)
                                {
                                    if (renderList[mm].sharedMaterials[nn] != null)
                                    {
                                        renderList[mm].sharedMaterials[nn].renderQueue = rq;
                                    }
                                }
                            }
                        }
                    }
                }
            };
        };
        SetDirty();
    }

    protected override void OnUpdate()
    {
        // 确保刷新
        if (mBDirty)
        {
            Init();
        }
    }

    void Update()
    {
        Vector3 pos = cachedTransform.position;
        if (oldPos != pos)
        {
            cachedTransform.position = pos;
            oldPos = pos;
        }
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Slots whose material is not a key of mCopies are left as they are, which covers shared
		// mode where no copies exist.
		for (int cc = 0; cc < renderList.Count; ++cc)
		{
			if (renderList[cc] == null)
			{
				continue;
			}
			Material[] materials = renderList[cc].sharedMaterials;
			for (int mm = 0; mm < materials.Length; ++mm)
			{
				Material original;
				if (materials[mm] != null && mCopies.TryGetValue(materials[mm], out original))
				{
					materials[mm] = original;
				}
			}
			renderList[cc].sharedMaterials = materials;
		}
		// Copies are destroyed only after the collected renderers have been pointed back at the
		// originals.
		foreach (Material copy in mCopies.Keys)
		{
			Destroy(copy);
		}
		mCopies.Clear();
	}

	/// <summary>
	/// Affects direct children only; this object and deeper descendants keep their own active
	/// flags.
	/// </summary>
	public void SetEnable(bool isEnable)
	{
		Transform trans = transform;
		for (int mm = 0, mmMax = trans.childCount; mm < mmMax; ++mm)
		{
			trans.GetChild(mm).gameObject.SetActive(isEnable);
		}
	}

	public void SetRefreshDrawCall(bool isRefresh)
	{
		isRefreshDrawCall = isRefresh;
	}

	public static UIDepthHelper Begin(GameObject obj, bool isShareMaterial = false)
	{
		UIDepthHelper depthHelper = null;
		depthHelper = obj.GetComponent<UIDepthHelper>();
		if (depthHelper == null)
		{
			// The isShareMaterial field initializer reads sBeginShare while AddComponent
			// constructs the component, and OnEnable runs Init during that call too. So the flag
			// must be set before the call and cleared right after.
			sBeginShare = isShareMaterial;
			depthHelper = obj.AddComponent<UIDepthHelper>();
			sBeginShare = false;
		}
		if (depthHelper != null)
		{
			// For a component that already existed this only updates the flag; materials copied by
			// an earlier Init stay copied.
			depthHelper.isShareMaterial = isShareMaterial;
		}
		return depthHelper;
	}

	public static void End(GameObject obj)
	{
		UIDepthHelper depthHelper = obj.GetComponent<UIDepthHelper>();
		if (depthHelper != null)
		{
			// Destroying the component runs OnDestroy, which restores the original materials.
			Destroy(depthHelper);
		}
	}

	[DoNotToLua()]
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		// Alpha 0 keeps the unit quad invisible while still giving the widget geometry to fill.
		Color32 color = new Color32(255, 255, 255, 0);
		verts.Add(new Vector3(0.0f, 0.0f));
		verts.Add(new Vector3(0.0f, 1.0f));
		verts.Add(new Vector3(1.0f, 1.0f));
		verts.Add(new Vector3(1.0f, 0.0f));
		uvs.Add(new Vector2(0.0f, 0.0f));
		uvs.Add(new Vector2(0.0f, 1.0f));
		uvs.Add(new Vector2(1.0f, 1.0f));
		uvs.Add(new Vector2(1.0f, 0.0f));
		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
		cols.Add(color);
	}
}
