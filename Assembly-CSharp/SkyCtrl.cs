/*
 * Turns the in-game hour from the time controller into lighting and sky-shader input. On each
 * UpdateSky call it wraps the hour, samples the exposure and Rayleigh curves, sets ambient colour,
 * then colours and rotates the direct light, and last pushes global shader vectors and skybox
 * material values through InitMaterial. The computed properties derive scattering coefficients,
 * day, sunset and night weights, and corona values from SkySetting and the current light
 * directions. OnEnable must copy the light references from tCtrl before InitMaterial runs, because
 * nearly every property reads DirectLight or MainLight.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SkyCtrl:MonoBehaviour
{
    //天空球的材质球
    public Material skyMat;
    public SkySetting setting;
    public SKYPARAMSCOLLECTION.CloudParam cloudsSettings;
    public TimeCtrl tCtrl;
    private Quaternion sunEuler;
    private Matrix4x4 moon_wtl;
    private float Timeline; //游戏内时间
    
    public bool LinearSpace = true;
    
    public Camera myCam;
    public Transform DirectLight;
    public Light MainLight;

    /// <summary>
    /// Mie coefficient of 0.0036 on every channel; it goes to _betaM and also scales mieConst.
    /// </summary>
    private readonly Vector3 BetaM = new Vector3(4.0E-3f, 4.0E-3f, 4.0E-3f) * 0.9f;
    
    private readonly Vector2[] tab = new Vector2[]
	{
		new Vector2(0.8979078f, -0.34760854f),
		new Vector2(0.5502993f, 0.27358666f),
		new Vector2(0.823886f, 0.09885307f),
		new Vector2(0.922739f, -0.12210886f),
		new Vector2(0.80063015f, -0.0889568f),
		new Vector2(0.7116734f, 0.15886442f),
		new Vector2(0.8705378f, 0.08548456f),
		new Vector2(0.9560224f, -0.05811454f)
	};
    public float Exposure;
	public float RayleighScattering;


    public GameObject SunLight;

	#region Enable Functions

	void Awake()
	{
        
	}
	
	/// <summary>
	/// With ExecuteInEditMode this also runs in the editor. tCtrl must already be assigned, or this
	/// method throws before the material is set.
	/// </summary>
	void OnEnable()
	{
        DirectLight = tCtrl.DirectLight;
        MainLight = tCtrl.MainLight;
		if (skyMat != null)  InitMaterial(skyMat);
	}
	
    #endregion


	#region Update Skybox

	public void UpdateSky()
	{   
        Timeline = tCtrl.Timeline;

        //时间跳出范围
        if (Timeline >= 24) Timeline = 0;
        if (Timeline < 0) Timeline = 24;

        // These two values have to be set before InitMaterial, because skyMultiplier, SunsetTime,
        // betaR_RayleighOffset and the cloud shade colour all read them.
        Exposure = setting.ExposureCurve.Evaluate(Timeline);
        RayleighScattering = setting.RayleighScatteringCurve.Evaluate(Timeline);

        //Update Lights
        UpdateAmbientLight();
        // This runs before InitMaterial so the shader gets this frame's light rotation and colour
        // instead of last frame's.
        CalculateDirectLight(); 

        if(skyMat != null)  InitMaterial(skyMat);
        // The keyword is set globally, so it affects every shader that uses it, not just skyMat.
        if (setting.SkyboxHDR) Shader.EnableKeyword("USKY_HDR_MODE");
        else Shader.DisableKeyword("USKY_HDR_MODE");
	}

    //Calculate Direct Light Settings, Light Color, Light Intensity
	public void CalculateDirectLight()
	{   
        if (MainLight == null)
		{
            MainLight = DirectLight.GetComponent<Light>();
		}
	    // Light colour is always sampled with solar time, even at night when the intensity curve
	    // switches to lunar time.
	    MainLight.color = setting.LightColor.Evaluate(tCtrl.GameTime.solarTime);
		float intensity;

		// By day DirectLight copies the sun's rotation, and at night the moon's. The moon matrices
		// and _SunDirReal therefore follow whichever body is active.
		if (!tCtrl.isNight)
		{
	        intensity = setting.directLightSunIntensity.Evaluate(tCtrl.GameTime.solarTime);
            DirectLight.rotation = tCtrl.Sun.transform.rotation;
		}
		else
		{
	        intensity = setting.directLightMoonIntensity.Evaluate(tCtrl.GameTime.lunarTime);
            DirectLight.rotation = tCtrl.Moon.transform.rotation;
		}
        MainLight.intensity = intensity;
        // SunLight always follows the sun, even at night, so SunDir and the values built from it
        // (uMuS, DayTime) track the real sun position.
        SunLight.transform.rotation = tCtrl.Sun.transform.rotation;
	}

    public void UpdateAmbientLight()
	{
		// Gradient colour is scaled by the intensity curve; both are keyed by solar time.
		Color color = setting.ambientSkyColor.Evaluate(tCtrl.GameTime.solarTime) * setting.ambientIntensity.Evaluate(tCtrl.GameTime.solarTime);			
		RenderSettings.ambientSkyColor = color;
	}
	
    // 计算球体与射线相交距离，
    //射线原点_Pos,射线方向_Direction,球体位置_SphereCenter,球体半径_SphereRadius
    // returns distance of the second intersection.
    private float ComputeFarSphereIntersection(Vector3 _Pos, Vector3 _Direction,Vector3 _SphereCenter, float _SphereRadius)
    {
        //云层位置到相机的向量,（射线起点减去球体中心）
        Vector3 relCameraPos = _Pos - _SphereCenter;
        //云层位置到相机向量和太阳方向向量直接的夹角的余弦越
        float b = Vector3.Dot(_Direction, relCameraPos);
        // The ray direction is taken to have unit length, so the quadratic reduces to t = -b ±
        // sqrt(b² - c). Example: origin (0,0,0), centre (0,-10,0), radius 12 and direction up give
        // b = 10, c = -44, d = 144, e = 12, result 2.
        float c = Vector3.Dot(relCameraPos, relCameraPos) - (_SphereRadius * _SphereRadius);
        float d = b * b - c;
        float e = Mathf.Sqrt(d);
        // Only the far root is returned. With the origin inside the sphere (c < 0), that is the
        // exit distance along the ray.
        return -b + e;
    }


    //Pass material setting to shader
    public void InitMaterial(Material mat)
	{
		Shader.SetGlobalVector("_SunDir", SunDir);
        Shader.SetGlobalVector("_SunDirReal", DirectLight.transform.forward * -1.0f);
        // The moon direction is the negated third column of the matrix from getMoonMatrix.
        Shader.SetGlobalVector("_MoonDir",-getMoonMatrix.GetColumn(2));
        Shader.SetGlobalMatrix("_Moon_wtl", getMoonMatrix);
		Shader.SetGlobalVector("_betaR", (Vector4)betaR_RayleighOffset);
		Shader.SetGlobalVector("_betaM", BetaM);
		Shader.SetGlobalVector("_SkyMultiplier", skyMultiplier);

		// A larger SunSize yields a smaller value; across its range of 0.001 to 10, the value runs
		// from 32000 down to 3.2.
		mat.SetFloat("_SunSize", 32.0f / setting.SunSize);
		mat.SetVector("_mieConst", mieConst);
		mat.SetVector("_miePhase_g", miePhase_g);
		mat.SetVector("_GroundColor", bottomTint);
		mat.SetVector("_NightHorizonColor", getNightHorizonColor);
		mat.SetVector("_NightZenithColor", getNightZenithColor);
        mat.SetVector("_MoonInnerCorona", getMoonInnerCorona);
        mat.SetVector("_MoonOuterCorona", getMoonOuterCorona);
		mat.SetFloat("_MoonSize", setting.MoonSize);
		mat.SetVector("_colorCorrection", ColorCorrection);

		// Only Rotation mode turns the night sky with DirectLight; Static and Off both send
		// identity.
		if(setting.NightSky == SkySetting.NightModes.Rotation)
			mat.SetMatrix("rotationMatrix", getMoonWorldToLocalMatrix);
		else
			mat.SetMatrix("rotationMatrix", Matrix4x4.identity);

        mat.SetFloat("_OuterSpaceIntensity", setting.OuterSpaceIntensity);
        mat.SetTexture("_WeatherMap", cloudsSettings.customWeatherMap);
        float cloudBottom = cloudsSettings.bottomCloudHeight + cloudsSettings.cloudsHeightMod;
        float cloudTop = cloudsSettings.topCloudHeight + cloudsSettings.cloudsHeightMod;
        // Packed as (bottom, top, thickness, sphere scale). Example: bottom 1500, top 3500 and mod
        // 0 give (1500, 3500, 2000, cloudsWorldScale*10).
        mat.SetVector("_CloudsParameter", new Vector4(cloudBottom, cloudTop, (cloudTop - cloudBottom), cloudsSettings.cloudsWorldScale * 10f));

        // The sphere is centred cloudsWorldScale*10 below the camera's x/z, and its radius is that
        // depth plus the cloud base. Its top therefore sits at the cloud-base height, and the ray
        // toward the light finds where it crosses that curved base.
        float d = ComputeFarSphereIntersection(myCam.transform.position, -DirectLight.transform.forward, new Vector3(myCam.transform.position.x, -cloudsSettings.cloudsWorldScale * 10f, myCam.transform.position.z), cloudsSettings.cloudsWorldScale * 10f + cloudBottom);
        Vector3 sunHitPos = myCam.transform.position + d * -DirectLight.transform.forward;

        mat.SetVector("_SunHitPos",sunHitPos);

        // Terms (1-g², 1+g², 2g) of the Henyey-Greenstein phase function, with g = hgPhase; g =
        // 0.5 gives (0.75, 1.25, 1).
        mat.SetVector("_Gparam", new Vector3(1f - (cloudsSettings.hgPhase * cloudsSettings.hgPhase), 1f + (cloudsSettings.hgPhase * cloudsSettings.hgPhase), 2f * cloudsSettings.hgPhase));
        mat.SetFloat("AlphaSaturation", cloudsSettings.AlphaSaturation);
        mat.SetFloat("_AlphaEPower", cloudsSettings.AlphaEPower);
        mat.SetFloat("Attenuation", cloudsSettings.Attenuation);
        mat.SetFloat("stepSize", cloudsSettings.stepSize);
        mat.SetFloat("_BeepPower", cloudsSettings.BeepPower);
        mat.SetTexture("_NoiseTex", cloudsSettings.NoiseTex);
        mat.SetFloat("_NoiseSpeed", cloudsSettings.NoiseSpeed);
        mat.SetFloat("_NoiseWeight", cloudsSettings.NoiseWeight);
        mat.SetFloat("_NoiseTilling", cloudsSettings.NoiseTilling);
        mat.SetFloat("_HaloIntensity", cloudsSettings.HaloIntensity);
        mat.SetFloat("_HgIntensity", cloudsSettings.HgIntensity);
        mat.SetFloat("_MinHg", cloudsSettings.MinHg);

        //根据日变化影响环境光（先模拟气氛）
        float _sunDot = Mathf.Max(Mathf.Pow(0.25f, 1.5f), DayTime);
        _sunDot *= Mathf.Sqrt(Exposure);

        mat.SetVector("ShadeColorFromSun", MainLight.color * _sunDot);
        mat.SetFloat("_SunColorIntensity", cloudsSettings.SunColorIntensity);
        mat.SetFloat("_SkyColorIntensity", cloudsSettings.SkyColorIntensity);
    }

	public float Timeline01
	{
		// Maps hours 0–24 to 0–1; used to sample NightZenithColor.
		get { return Timeline / 24.0f; }
	}

	public Vector3 SunDir
	{
		get
		{
			// When SunLight is unassigned, a fixed direction is returned so the shader still gets
			// a value.
			return SunLight != null ? (SunLight.transform.forward * -1.0f) : new Vector3(0.321f, 0.766f, -0.557f);
		}
	}

	private Matrix4x4 getMoonWorldToLocalMatrix
	{
		get { return DirectLight != null ? DirectLight.transform.worldToLocalMatrix : Matrix4x4.identity; }
	}

    private Matrix4x4 getSunLocalToWorldMatrix
    {
        get { return DirectLight != null ? DirectLight.transform.localToWorldMatrix : Matrix4x4.identity; }
    }
    private Matrix4x4 getMoonMatrix//Moon
    {
        get
        {
            // The moon matrix comes from DirectLight, so it matches the moon only while
            // CalculateDirectLight has aligned that light with the moon. The result is also
            // written into the moon_wtl field.
            if (DirectLight == null)
            {
                moon_wtl = Matrix4x4.TRS(Vector3.zero, new Quaternion(-0.9238795F, 0.0000000881720440F, 0.0000000881720440F, 0.3826835F), Vector3.one);
            }
            else if (DirectLight != null)
            {
                moon_wtl = DirectLight.transform.worldToLocalMatrix;
                moon_wtl.SetColumn(2, Vector4.Scale(new Vector4(1.0f, 1.0f, 1.0f, -1.0f), moon_wtl.GetColumn(2)));
            }

            return moon_wtl;
        }
    }

	/// <summary>
	/// 可变范围波长
	/// </summary>
	private Vector3 variableRangeWavelengths
	{
		get
		{
			// SkyTint 0 moves a channel's wavelength up 150 nm, 1 moves it down 150 nm, and 0.5
			// leaves it unchanged: red 680 with tint 1 becomes 530.
			return new Vector3(Mathf.Lerp(setting.Wavelengths.x + 150.0f, setting.Wavelengths.x - 150.0f, setting.SkyTint.r),
                               Mathf.Lerp(setting.Wavelengths.y + 150.0f, setting.Wavelengths.y - 150.0f, setting.SkyTint.g),
                               Mathf.Lerp(setting.Wavelengths.z + 150.0f, setting.Wavelengths.z - 150.0f, setting.SkyTint.b));
		}
	}
    public Vector3 BetaR
    {
        get
        {
            // Converts nanometres to metres and scales by the inverse fourth power. Blue at 440 nm
            // thus scatters about (680/440)^4 ≈ 5.7 times more than red at 680 nm.
            Vector3 _waveLenth = variableRangeWavelengths * 1.0E-9f;
            Vector3 _premiumW = new Vector3(Mathf.Pow(_waveLenth.x, 4), Mathf.Pow(_waveLenth.y, 4), Mathf.Pow(_waveLenth.z, 4));
            Vector3 _mulW = 7.635E+25f * _premiumW * 5.755f;
            float _valueV = 8.0f * Mathf.Pow(Mathf.PI, 3) * Mathf.Pow(0.0006001896f, 2) * 6.105f;
            Vector3 result = 1000.0f * new Vector3(_valueV / _mulW.x, _valueV / _mulW.y, _valueV / _mulW.z);
            return result;

        }
    }
	private Vector3 betaR_RayleighOffset
	{
        // RayleighScattering is floored at 0.001 so that a curve value of zero or below still
        // leaves a small coefficient.
        get { return BetaR * Mathf.Max(0.001f, RayleighScattering); }
	}

	public float uMuS
	{
		// The sun's height is clamped so the lowest result is about 0. For y = 0 the result is
		// 0.739, for y = 1 about 2.0, and for y = -0.1975 about 0.
		get { return Mathf.Atan(Mathf.Max(SunDir.y, -0.1975f) * 5.35f) / 1.1f + 0.739f; }
	}

	public float DayTime
	{
		// This reaches 1 once SunDir.y is above roughly 0.055, so full day starts just over the
		// horizon.
		get { return Mathf.Clamp01(uMuS); }
	}

	public float SunsetTime
	{
        // Zero until uMuS passes 1, then rises faster when RayleighScattering is lower. Example:
        // uMuS 1.2 with scattering 1 gives 0.3.
        get { return Mathf.Clamp01((uMuS - 1f) * (1.5f / Mathf.Pow(RayleighScattering, 4))); }
	}

	public float NightTime
	{
		get { return 1 - DayTime; }
	}

	public Vector3 miePhase_g
	{
		get
		{
			float mieSqr = setting.SunAnisotropyFactor * setting.SunAnisotropyFactor;
			// With g = 0.76, g² = 0.5776, giving (0.164 × correction, 1.578, 1.52); correction is
			// 2 only in linear HDR.
			float correction = (LinearSpace && setting.SkyboxHDR) ? 2.0f : 1.0f;
			return new Vector3(correction * ((1.0f - mieSqr) / (2.0f + mieSqr)), 1.0f + mieSqr, 2.0f * setting.SunAnisotropyFactor);
		}
	}

	public Vector3 mieConst
	{
		// Expressed relative to the red channel, so x is always BetaM.x * MieScattering.
		get { return new Vector3(1f, BetaR.x / BetaR.y, BetaR.x / BetaR.z) * BetaM.x * setting.MieScattering; }
	}
    public Vector3 skyMultiplier
	{
        // Packs the sunset, day and night weights that the sky shader blends.
        get { return new Vector3(SunsetTime, Exposure * 4.0f * DayTime * Mathf.Sqrt(RayleighScattering), NightTime); }
	}

	private Vector3 bottomTint
	{
		get
		{
			// Dividing by a darker ground colour gives a larger tint value for that channel.
			float colMult = LinearSpace ? 0.01f : 0.02f;
            return new Vector3(betaR_RayleighOffset.x / (setting.GroundColor.r * colMult), betaR_RayleighOffset.y / (setting.GroundColor.g * colMult), betaR_RayleighOffset.z / (setting.GroundColor.b * colMult));
		}
	}

	public Vector2 ColorCorrection
	{
		// Three cases: linear with HDR, linear without HDR (1, 2), and gamma (1, 1).
		get { return (LinearSpace && setting.SkyboxHDR) ? new Vector2(0.38317f, 1.413f) : (LinearSpace) ? new Vector2(1.0f, 2.0f) : Vector2.one; }
	}

    public Color getNightHorizonColor
	{
		// Scaled by NightTime, so it is black once DayTime reaches 1.
		get { return setting.NightHorizonColor * NightTime; }
			 
	}

	public Color getNightZenithColor
	{
		// Scaled to 1% of the gradient colour at the current point of the day.
		get { return setting.NightZenithColor.Evaluate(Timeline01) * 0.01f; }
	}

	float moonCoronaFactor
	{
		get //显示NightMode=Static的值1，NightMode=Rotation的为当前月亮方向的向上值(0~1)
		{
			float _finalCoronaValue = 0.0f;
			// Without a DirectLight this is 0, which zeroes the corona in Rotation mode.
			float _moonState = (DirectLight != null) ? DirectLight.transform.forward.y : 0.0f;//月亮上菜于地平线为负,下菜于地平线为正
			if (setting.NightSky == SkySetting.NightModes.Rotation)
				_finalCoronaValue = NightTime * -_moonState;
			else
				_finalCoronaValue = NightTime;

			return _finalCoronaValue;
		}
	}

	Vector4 getMoonInnerCorona
	{
		get
		{
            // The alpha sets the size term as 400 / alpha; the default 0.5 gives 800.
            return new Vector4(setting.MoonInnerCorona.r * moonCoronaFactor, setting.MoonInnerCorona.g * moonCoronaFactor, setting.MoonInnerCorona.b * moonCoronaFactor, 4.0E+2f / setting.MoonInnerCorona.a);
		}
	}

	Vector4 getMoonOuterCorona
	{
		get
		{
			// The size term is 16, 12 or 8 divided by alpha: 32 for linear HDR at the default
			// alpha of 0.5.
			float sqrMoonSize = LinearSpace ? (setting.SkyboxHDR ? 16f : 12f) : 8f;

			return new Vector4(setting.MoonOuterCorona.r * 0.25f * moonCoronaFactor, setting.MoonOuterCorona.g * 0.25f * moonCoronaFactor, setting.MoonOuterCorona.b * 0.25f * moonCoronaFactor, sqrMoonSize/setting.MoonOuterCorona.a);
		}
	}

	private float starBrightness
	{
		get
		{
			// Stars get a 1.5 boost in gamma space and fade in with NightTime.
			float colMult = LinearSpace ? 1.0f : 1.5f;
			return setting.StarIntensity * NightTime * colMult;
		}
	}

	#endregion

}
