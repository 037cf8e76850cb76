/*
 * Keeps the particle systems and mesh renderers under a soft-clipped UIPanel cut to that panel's
 * rectangle. Start checks for the panel. It then gives each child material a clip shader variant
 * and schedules Clip to repeat every m_clipInterval seconds. Each Clip call recomputes the panel's
 * area from its world corners and writes it into every child material's "_Area" vector. It repeats
 * the shader swap so that renderers added after Start are covered too. OnDestroy cancels the
 * repeat.
 */
using UnityEngine;

public class ParticleClipHelper : MonoBehaviour
{

	/// <summary>
	/// Static, so every instance shares it; CalcClipArea overwrites it and returns it by value, so
	/// callers hold a copy.
	/// </summary>
	private static Vector4    m_clipArea = Vector4.zero;
	private UIPanel m_Panel;
	private Shader  m_Shader;
	public float m_clipInterval = 0.05f;

	void Start()
	{
		m_Panel = GetComponent<UIPanel>();
		if(m_Panel == null)
		{
			Debug.LogError("ParticleClipHelper Can't find the right UIPanel");
			return;
		}

		if(m_Panel.clipping != UIDrawCall.Clipping.SoftClip)
		{
			Debug.LogError("ParticleClipHelper Panel's clip type should be softClip");
		}

		// Skips all setup when Clip is already scheduled on this component.
		if (!IsInvoking ("Clip"))
		{
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem> ();
			MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < particleSystems.Length; i++)
			{
				ParticleSystem ps = particleSystems[i];

				// Renderer.material gives this renderer its own material instance, so swapping its
				// shader leaves other renderers alone.
				Material mat = ps.GetComponent<Renderer>().material ;
				if(mat == null){
					continue;
				}
				if(mat.shader.name.Contains("Clip") == false)
				{
					// A shader named "X" is replaced by one named "XClip 1" when that exists; if
					// the lookup returns null the material is left unchanged.
					Shader sd = ResCommon.instance.findShader( mat.shader.name + "Clip 1"  );
					if(sd != null){
						mat.shader = sd;
					
					}
				}			
			}

			for (int i = 0; i < meshRenderers.Length; i++)
			{
				MeshRenderer mr = meshRenderers[i];

				Material mat =  mr.GetComponent<Renderer>().material ;
				if(mat == null){
					continue;
				}
				if(mat.shader.name.Contains("Clip") == false)
				{
					Shader sd = ResCommon.instance.findShader( mat.shader.name + "Clip 1"  );
					if(sd != null){
						mat.shader = sd;
					}
				}
			}
			
			// The first call runs at once, then every m_clipInterval seconds; the default of 0.05
			// gives about 20 updates a second.
			InvokeRepeating ("Clip", 0, m_clipInterval);
		}
	}

	private  Vector4 CalcClipArea()
	{
		Vector3[] worldCorners = m_Panel.worldCorners;

		// Corner 0 and corner 2 are taken as the opposite corners of the panel rectangle.
		float x0 = worldCorners[0].x;
		float y0 = worldCorners[0].y;
		float x1 = worldCorners[2].x;
		float y1 = worldCorners[2].y;

		// Despite the name these are half the width and half the height; a zero-width or
		// zero-height panel leads to division by zero below.
		float centerX = (x1 - x0) * 0.5f;
		float centerY = (y1 - y0) * 0.5f;

		// The values make wx*z + x equal -1 at the left edge and 1 at the right. Example: x0=0,
		// x1=4 gives half 2, x=-1, z=0.5, so wx=0 gives -1 and wx=4 gives 1.
		m_clipArea.x = -(x0 + centerX) / centerX;
		m_clipArea.y = -(y0 + centerY) / centerY;
		m_clipArea.z = 1 / centerX;
		m_clipArea.w = 1 / centerY;

		return m_clipArea;
	}
		
	private void Clip()
	{
		Vector4 clipArea = CalcClipArea ();	
		
		// Children are fetched again on each tick, so renderers spawned later still get clipped.
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem> ();
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < particleSystems.Length; i++)
		{
			ParticleSystem ps = particleSystems[i];

			Material mat = ps.GetComponent<Renderer>().material ;
			if(mat == null){
				continue;
			}
			if(mat.shader.name.Contains("Clip") == false)
			{
				Shader sd = ResCommon.instance.findShader( mat.shader.name + "Clip 1"  );
				if(sd != null){
					mat.shader = sd;
				}
			}

			mat.SetVector("_Area", clipArea);
		}

		for (int i = 0; i < meshRenderers.Length; i++)
		{
			MeshRenderer mr = meshRenderers[i];

			Material mat =  mr.GetComponent<Renderer>().material ;
			if(mat == null){
				continue;
			}
			if(mat.shader.name.Contains("Clip") == false)
			{
				Shader sd = ResCommon.instance.findShader( mat.shader.name + "Clip 1"  );
				if(sd != null){
					mat.shader = sd;
				}
			}
			mat.SetVector("_Area", clipArea);
		}


	}

	void OnDestroy()
	{		
		CancelInvoke ("Clip");
	
	}

}
