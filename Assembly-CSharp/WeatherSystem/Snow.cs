/*
 * Drives a snow effect around a moving reference: a cold-dome mesh, two emitters of stretched
 * streaks and one emitter of billboard flakes. InternalInit builds the materials, child objects
 * and the particle settings that do not change, hides the object, and hands the base class an
 * ordered asset list plus a callback that binds the loaded textures and mesh by position. Apply
 * copies tuning values into the public fields and pushes them into whichever materials and
 * emitters already exist. Each frame, OnUpdate places the dome and the three emitters relative to
 * heightRef and movingRef, so both must be assigned for anything to follow.
 */
using UnityEngine;

namespace WeatherSystem
{
    public class Snow : Weather
    {
        /// <summary>
        /// Only the world Y of heightRef is read, and it sets the dome's height. movingRef supplies
        /// the centre and the heading that every emitter is placed around.
        /// </summary>
        [Header("Common")] public Transform heightRef;
        public Transform movingRef;

        /// <summary>
        /// Apply multiplies this radius by COLD_DOME_SCALE_CORRECTION to get the dome's uniform
        /// local scale.
        /// </summary>
        [Header("Cold Dome")] public float coldDomeRadius;
        public float layer0Strength;
        public float layer1Strength;
        /// <summary>
        /// Apply packs these as (tiling U, tiling V, scrolling U, scrolling V) and sends them
        /// unchanged to the dome material.
        /// </summary>
        public Vector4 layer0Params;
        public Vector4 layer1Params;
        public Vector4 coldDomeEffectColor;

        [Header("Stretches")] public Vector4 stretchTint;

        /// <summary>
        /// Lifetime and max together set the emission rate as max / lifetime, so the lifetime must
        /// be positive for a finite rate.
        /// </summary>
        [Header("Fixed Snow Stretches")] public float fixStretchLifetime;
        public int fixStretchMax;
        public Vector3 fixStretchEmitterScale;
        public Vector3 fixStretchMinSpeed;
        public Vector3 fixStretchMaxSpeed;
        /// <summary>
        /// Vertical offset of the fixed streak emitter above movingRef's position.
        /// </summary>
        public float fixStretchHeight;

        [Header("Tangent Plane Snow Stretches")]
        public float tanStretchLifetime;

        public int tanStretchMax;
        public Vector3 tanStretchEmitterScale;
        public Vector3 tanStretchMinSpeed;
        public Vector3 tanStretchMaxSpeed;
        /// <summary>
        /// The radius and the two angles place the tangent emitter on a sphere around a point
        /// tanStretchDistance ahead of movingRef. The angles are in radians because they go
        /// straight into Mathf.Cos and Mathf.Sin.
        /// </summary>
        public float tanStretchRadius;
        public int tanStretchDistance;
        public float tanStretchPhi;
        public float tanStretchTheta;

        [Header("Distant Snow Pieces")] public Vector4 pieceTint;
        public float pieceLifetime;
        public int pieceMax;
        public Vector3 pieceEmitterScale;
        /// <summary>
        /// Flake speeds are scalar start speeds along the emitter's direction, unlike the per-axis
        /// velocity ranges of the streak emitters.
        /// </summary>
        public float pieceMinSpeed;
        public float pieceMaxSpeed;
        public float pieceRadius;
        public int pieceDistance;
        public float pieceDirectionPhi;
        public float pieceDirectionTheta;

        /// <summary>
        /// InternalInit creates these lazily. Every later use checks them first, so Apply and
        /// OnUpdate skip any that are not yet built.
        /// </summary>
        private Material coldDomeMat;
        private MeshFilter coldDome;
        private Material snowPieceMat;
        private ParticleSystem piecePS;
        private Material snowStretchMat;
        private ParticleSystem fixStretchPS;
        private ParticleSystem tanStretchPS;

        private const float COLD_DOME_SCALE_CORRECTION = 6.5f;
        private const float PIECE_RANDOMIZE_DIR = 0.05f;
        private const float PIECE_RANDOMIZE_ROT = 0.5f;
        private const float PIECE_START_ROT = 20f;

        #region   uniforms
        /// <summary>
        /// Only x and y reach the particle system, as the minimum and maximum start size, because
        /// the field is a Vector2.
        /// </summary>
        readonly Vector2 FIX_STRETCH_SIZE_RANGE = new Vector3(0.2f, 0.4f, 1.0f);
        /// <summary>
        /// x and y are the lower bounds for tangent streak width and length. Each upper bound is
        /// twice the lower, giving 0.35–0.7 and 0.5–1.0.
        /// </summary>
        readonly Vector3 TAN_STRETCH_SIZE_RANGE = new Vector3(0.35f, 0.5f, 1f);
        readonly Vector2 PIECE_SIZE_RANGE = new Vector3(0.35f, 0.5f, 1f);
        readonly Color FIX_STRETCH_COLOR = new Color(1f, 1f, 1f, 0.75f);
        /// <summary>
        /// Each particle gets a random colour between the lower and the upper colour.
        /// </summary>
        readonly Color TAN_STRETCH_COLOR_LOWER = new Color(0.85f, 0.85f, 0.85f, 0.5f);
        readonly Color TAN_STRETCH_COLOR_UPPER = Color.white;
        readonly Color PIECE_COLOR_LOWER = new Color(0.84f, 0.84f, 0.84f, 0.84f);
        readonly Color PIECE_COLOR_UPPER = new Color(1f, 1f, 1f, 0.84f);

        private readonly string UNIFORM_MODULATE_COLOR = "_ModulateColor";
        #endregion

        readonly string COLD_DOME_SHADER_NAME = "Weather/ColdDome";
        readonly string SNOW_PIECE_SHADER_NAME = "Weather/SnowPiece";
        readonly string SNOW_STRETCH_SHADER_NAME = "Weather/SnowPiece";
        readonly string UNIFORM_SNOW_TEX = "_MainTex";
        readonly string UNIFORM_MASK_TEX = "_MaskTex";
        readonly string UNIFORM_LAYER_TEX0 = "_Layer0Tex";
        readonly string UNIFORM_LAYER_COLOR0 = "_Layer0Color";
        readonly string UNIFORM_LAYER_ST0 = "_Layer0UVScolling";
        readonly string UNIFORM_LAYER_TEX1 = "_Layer1Tex";
        readonly string UNIFORM_LAYER_COLOR1 = "_Layer1Color";
        readonly string UNIFORM_LAYER_ST1 = "_Layer1UVScolling";
        readonly string UNIFORM_DOME_COLOR = "_EffectColor";
        readonly string UNIFORM_SUB_UV = "_SubUV";
        readonly string UNIFORM_MASK_UV_SCROLL = "_MaskUVScrolling";

        /// <summary>
        /// Builds each material, emitter and the dome only when it is missing, so a second call
        /// reuses the existing objects and rebuilds only the asset list and callback. The base
        /// class runs the callback only after a successful load.
        /// </summary>
        protected override void InternalInit(out string editorResPath, out System.Collections.Generic.KeyValuePair<string, System.Type>[] assets, out System.Action<bool, UnityEngine.Object[]> successCallback)
        {
            if (!snowStretchMat)
            {
                snowStretchMat = new Material(WeatherSystemGeneralInterface.LoadShader(SNOW_STRETCH_SHADER_NAME));
            }

            if (!snowPieceMat)
            {
                snowPieceMat = new Material(WeatherSystemGeneralInterface.LoadShader(SNOW_PIECE_SHADER_NAME));
            }

            // Fixed streaks use a box emitter with zero start speed. All their motion comes from
            // the world-space velocity-over-lifetime ranges set in Apply, and the stretch renderer
            // draws each particle along that velocity.
            if (!fixStretchPS)
            {
                GameObject go = new GameObject("SnowStretch_FIX");
                go.transform.parent = transform;
                fixStretchPS = go.AddComponent<ParticleSystem>();

                ParticleSystem.MainModule main = fixStretchPS.main;
                main.loop = true;
                main.startSpeed = 0f;
                main.startSize = new ParticleSystem.MinMaxCurve(FIX_STRETCH_SIZE_RANGE.x, FIX_STRETCH_SIZE_RANGE.y);
                main.startColor = FIX_STRETCH_COLOR;
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.playOnAwake = true;
                ParticleSystem.EmissionModule emission = fixStretchPS.emission;
                emission.enabled = true;
                ParticleSystem.ShapeModule shape = fixStretchPS.shape;
                shape.enabled = true;
                shape.shapeType = ParticleSystemShapeType.Box;
                // Rotating the box 90° about X turns its local Y extent onto the emitter's forward
                // axis. OnUpdate relies on this when it offsets the emitter by half of scale.y.
                shape.rotation = new Vector3(90f, 0f, 0f);
                ParticleSystem.VelocityOverLifetimeModule velocity = fixStretchPS.velocityOverLifetime;
                velocity.enabled = true;
                velocity.space = ParticleSystemSimulationSpace.World;
                ParticleSystemRenderer psr = fixStretchPS.gameObject.GetComponent<ParticleSystemRenderer>();
                psr.renderMode = ParticleSystemRenderMode.Stretch;
                psr.lengthScale = 1f;
                psr.sharedMaterial = snowStretchMat;
            }

            // Tangent streaks differ from the fixed ones in two ways: they get random sizes per
            // axis, and their velocity is in local space, so their speeds follow the tilt that
            // OnUpdate gives the emitter.
            if (!tanStretchPS)
            {
                GameObject go2 = new GameObject("SnowStretch_TAN");
                go2.transform.parent = transform;
                tanStretchPS = go2.AddComponent<ParticleSystem>();

                //Main setting
                ParticleSystem.MainModule main = tanStretchPS.main;
                main.loop = true;
                main.startSpeed = 0f;
                main.startSize3D = true;
                main.startSizeX = new ParticleSystem.MinMaxCurve(TAN_STRETCH_SIZE_RANGE.x, TAN_STRETCH_SIZE_RANGE.x * 2f);
                main.startSizeY = new ParticleSystem.MinMaxCurve(TAN_STRETCH_SIZE_RANGE.y, TAN_STRETCH_SIZE_RANGE.y * 2f);
                main.startSizeZ = 1f;
                main.startColor = new ParticleSystem.MinMaxGradient(TAN_STRETCH_COLOR_LOWER, TAN_STRETCH_COLOR_UPPER);
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.playOnAwake = true;

                //Emission setting
                ParticleSystem.EmissionModule emission = tanStretchPS.emission;
                emission.enabled = true;

                //Shape setting
                ParticleSystem.ShapeModule shape = tanStretchPS.shape;
                shape.enabled = true;
                shape.shapeType = ParticleSystemShapeType.Box;
                shape.rotation = new Vector3(90f, 0f, 0f);

                //Velocity setting
                ParticleSystem.VelocityOverLifetimeModule velocity = tanStretchPS.velocityOverLifetime;
                velocity.enabled = true;
                velocity.space = ParticleSystemSimulationSpace.Local;

                //Renderer setting
                ParticleSystemRenderer psr = tanStretchPS.gameObject.GetComponent<ParticleSystemRenderer>();
                psr.sharedMaterial = snowStretchMat;
                psr.renderMode = ParticleSystemRenderMode.Stretch;
                psr.lengthScale = 1f;
            }

            // Flakes are camera-facing billboards. Their start speed comes from Apply, and the box
            // shape emits along its direction with a small random spread.
            if (!piecePS)
            {
                GameObject go = new GameObject("SnowPieces");
                go.transform.parent = transform;
                piecePS = go.AddComponent<ParticleSystem>();

                // main
                ParticleSystem.MainModule main = piecePS.main;
                main.playOnAwake = true;
                main.startSpeed = 0f;
                main.startSize = new ParticleSystem.MinMaxCurve(PIECE_SIZE_RANGE.x, PIECE_SIZE_RANGE.y);
                main.startRotation = PIECE_START_ROT;
                // A value of 0.5 flips the spin direction of about half the particles.
                main.randomizeRotationDirection = PIECE_RANDOMIZE_ROT;
                main.startColor = new ParticleSystem.MinMaxGradient(PIECE_COLOR_LOWER, PIECE_COLOR_UPPER);
                main.simulationSpace = ParticleSystemSimulationSpace.World;

                // shape
                ParticleSystem.ShapeModule shape = piecePS.shape;
                shape.enabled = true;
                shape.shapeType = ParticleSystemShapeType.Box;
                shape.rotation = new Vector3(90f, 0f, 0f);
                shape.randomDirectionAmount = PIECE_RANDOMIZE_DIR;

                // renderer
                ParticleSystemRenderer psr = piecePS.gameObject.GetComponent<ParticleSystemRenderer>();
                psr.sharedMaterial = snowPieceMat;
                psr.renderMode = ParticleSystemRenderMode.Billboard;
                psr.alignment = ParticleSystemRenderSpace.View;
            }

            // The dome material is created together with the dome, and its sub-UV and mask-scroll
            // vectors are set only at that first creation.
            if (!coldDome)
            {
                if (!coldDomeMat)
                {
                    coldDomeMat = new Material(WeatherSystemGeneralInterface.LoadShader(COLD_DOME_SHADER_NAME));
                    coldDomeMat.SetVector(UNIFORM_SUB_UV, new Vector4(1f, 1f, 0f, 0f));
                    coldDomeMat.SetVector(UNIFORM_MASK_UV_SCROLL, new Vector4(1f, 1f, 0f, 0f));
                }

                GameObject go = new GameObject("ColdDome");
                go.transform.parent = transform;
                coldDome = go.AddComponent<MeshFilter>();
                MeshRenderer mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = coldDomeMat;
            }

            // Starts hidden, so nothing shows until the object is activated elsewhere.
            gameObject.SetActive(false);
            editorResPath = "snowy";
            // The callback reads the loaded objects by position in this order: 0 layer texture, 1
            // mask, 2 flake texture, 3 streak texture, 4 dome mesh.
            assets = new System.Collections.Generic.KeyValuePair<string, System.Type>[]
            {
                    new System.Collections.Generic.KeyValuePair<string, System.Type>("Textures/LayerTex.png", typeof(Texture2D)),
                    new System.Collections.Generic.KeyValuePair<string, System.Type>("Textures/MaskTex.png", typeof(Texture2D)),
                    new System.Collections.Generic.KeyValuePair<string, System.Type>("Textures/SnowPieceTex.png", typeof(Texture2D)),
                    new System.Collections.Generic.KeyValuePair<string, System.Type>("Textures/SnowStretchTex.png", typeof(Texture2D)),
                    new System.Collections.Generic.KeyValuePair<string, System.Type>("Models/ColdDome.asset", typeof(Mesh)),
            };
            // Relies on the materials and the dome created above. A failed cast leaves a null
            // texture or mesh in place.
            successCallback = (bool bLoadResSuc, UnityEngine.Object[] objs) =>
            {
                coldDomeMat.SetTexture(UNIFORM_LAYER_TEX0, objs[0] as Texture2D);
                coldDomeMat.SetTexture(UNIFORM_LAYER_TEX1, objs[0] as Texture2D);
                coldDomeMat.SetTexture(UNIFORM_MASK_TEX, objs[1] as Texture2D);
                snowPieceMat.SetTexture(UNIFORM_SNOW_TEX, objs[2] as Texture2D);
                snowStretchMat.SetTexture(UNIFORM_SNOW_TEX, objs[3] as Texture2D);
                coldDome.sharedMesh = objs[4] as Mesh;
            };
        }

        protected override void OnQualityChanged(Weather.Quality q)
        {

        }

        protected override void OnUpdate()
        {
            // Without both references, all placement is skipped and every object stays where it
            // was last put.
            if (heightRef && movingRef)
            {
                float heightPlane = heightRef.transform.position.y;
                Vector3 center = movingRef.transform.position;

                if (coldDome)
                {
                    // The dome follows movingRef horizontally but stays at heightRef's height.
                    coldDome.transform.position = new Vector3(center.x, heightPlane, center.z);
                }

                // Dropping Y gives a horizontal heading. When movingRef looks straight up or down,
                // the flattened vector is too short to normalize and becomes zero.
                Vector3 right = movingRef.transform.forward;
                Vector3 dirFlat = new Vector3(right.x, 0, right.z).normalized;

                if (fixStretchPS)
                {
                    // Half the box depth. Because the box's Y lies along forward, pushing the
                    // emitter this far ahead puts the box's near face at movingRef. Example:
                    // scale.y 20 gives 10, so the box spans from 0 to 20 units ahead.
                    float invRadius = 0.5f * fixStretchPS.shape.scale.y;
                    fixStretchPS.transform.rotation = Quaternion.FromToRotation(Vector3.forward, dirFlat);
                    fixStretchPS.transform.position = new Vector3(dirFlat.x * invRadius + center.x, center.y + fixStretchHeight, dirFlat.z * invRadius + center.z);
                }

                if (tanStretchPS)
                {
                    // tanStretchDistance is an int, so the anchor is a whole number of units ahead
                    // along the flat heading.
                    Vector3 distant = center + dirFlat * tanStretchDistance;
                    float cosT = Mathf.Cos(tanStretchTheta);
                    float sinT = Mathf.Sin(tanStretchTheta);
                    float cosP = Mathf.Cos(tanStretchPhi);
                    float sinP = Mathf.Sin(tanStretchPhi);
                    // (sinT·cosP, cosT, sinT·sinP) is a unit direction in world axes, with theta
                    // measured from +Y and phi around Y from +X toward +Z. Theta 0 gives straight
                    // up, and theta π/2 with phi 0 gives +X. The emitter's up axis is turned onto
                    // this direction, and its position is pushed out along it by tanStretchRadius.
                    Quaternion rotation = Quaternion.FromToRotation(Vector3.up, new Vector3(sinT * cosP, cosT, sinT * sinP));
                    tanStretchPS.transform.rotation = rotation;
                    tanStretchPS.transform.position = distant + new Vector3(sinT * cosP, cosT, sinT * sinP) * tanStretchRadius;
                }

                if (piecePS)
                {
                    Vector3 distant = center + dirFlat * pieceDistance;
                    float cosT = Mathf.Cos(pieceDirectionTheta);
                    float sinT = Mathf.Sin(pieceDirectionTheta);
                    float cosP = Mathf.Cos(pieceDirectionPhi);
                    float sinP = Mathf.Sin(pieceDirectionPhi);
                    // Unlike the tangent streaks, the tilt is applied after yawing to the flat
                    // heading, so the angles are relative to movingRef's facing.
                    Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, dirFlat) * Quaternion.FromToRotation(Vector3.up, new Vector3(sinT * cosP, cosT, sinT * sinP));
                    piecePS.transform.rotation = rotation;
                    // The offset uses movingRef's own right and forward axes, not the flattened
                    // heading, so pitch or roll of movingRef also moves the flakes. With theta 0
                    // the emitter sits pieceRadius straight above the anchor.
                    piecePS.transform.position = distant + (movingRef.right * sinT * cosP + Vector3.up * cosT + movingRef.forward * sinT * sinP) * pieceRadius;
                }
            }
        }

        /// <summary>
        /// Stores every argument in its matching public field, then pushes it into each material or
        /// emitter only if that object already exists. InternalInit does not read these fields, so
        /// values applied before it runs are only recorded.
        /// </summary>
        public void Apply(
            float coldDomeRadius,
            float layer0Strength, float layer1Strength,
            float layer0TilingU, float layer0TilingV, float layer0ScrollingU, float layer0ScrollingV,
            float layer1TilingU, float layer1TilingV, float layer1ScrollingU, float layer1ScrollingV,
            Vector4 coldDomeEffectColor,
            Vector4 stretchTint,
            float fixStretchLifetime, int fixStretchMax, float fixStretchHeight, Vector3 fixStretchEmitterScale, Vector3 fixStretchMinSpeed, Vector3 fixStretchMaxSpeed,
            float tanStretchLifetime, int tanStretchMax, Vector3 tanStretchEmitterScale, Vector3 tanStretchMinSpeed, Vector3 tanStretchMaxSpeed, float tanStretchRadius, int tanStretchDistance, float tanStretchPhi, float tanStretchTheta,
            Vector4 pieceTint,
            float pieceLifetime, int pieceMax, Vector3 pieceEmitterScale, float pieceMinSpeed, float pieceMaxSpeed, float pieceRadius, int pieceDistance, float pieceDirectionPhi, float pieceDirectionTheta)
        {
            this.coldDomeRadius = coldDomeRadius;
            this.layer0Strength = layer0Strength;
            this.layer1Strength = layer1Strength;
            this.layer0Params = new Vector4(layer0TilingU, layer0TilingV, layer0ScrollingU, layer0ScrollingV);
            this.layer1Params = new Vector4(layer1TilingU, layer1TilingV, layer1ScrollingU, layer1ScrollingV);
            this.coldDomeEffectColor = coldDomeEffectColor;

            if (coldDome)
            {
                // Example: radius 10 gives a uniform scale of 65.
                float scale = COLD_DOME_SCALE_CORRECTION * coldDomeRadius;
                coldDome.transform.localScale = new Vector3(scale, scale, scale);
                if (coldDomeMat)
                {
                    // Each strength becomes a grey colour with full alpha, so 0.5 gives (0.5, 0.5,
                    // 0.5, 1).
                    coldDomeMat.SetVector(UNIFORM_LAYER_COLOR0, new Vector4(layer0Strength, layer0Strength, layer0Strength, 1f));
                    coldDomeMat.SetVector(UNIFORM_LAYER_COLOR1, new Vector4(layer1Strength, layer1Strength, layer1Strength, 1f));
                    coldDomeMat.SetVector(UNIFORM_LAYER_ST0, layer0Params);
                    coldDomeMat.SetVector(UNIFORM_LAYER_ST1, layer1Params);
                    coldDomeMat.SetVector(UNIFORM_DOME_COLOR, coldDomeEffectColor);
                }
            }

            this.stretchTint = stretchTint;
            if (snowStretchMat)
            {
                snowStretchMat.SetColor(UNIFORM_MODULATE_COLOR, stretchTint);
            }

            this.fixStretchLifetime = fixStretchLifetime;
            this.fixStretchMax = fixStretchMax;
            this.fixStretchHeight = fixStretchHeight;
            this.fixStretchEmitterScale = fixStretchEmitterScale;
            this.fixStretchMinSpeed = fixStretchMinSpeed;
            this.fixStretchMaxSpeed = fixStretchMaxSpeed;
            if (fixStretchPS)
            {
                // main
                ParticleSystem.MainModule main = fixStretchPS.main;
                main.startLifetime = fixStretchLifetime;
                main.maxParticles = fixStretchMax;
                // emission
                ParticleSystem.EmissionModule emission = fixStretchPS.emission;
                // Emits max particles per lifetime, so the live count hovers near maxParticles.
                // Example: 200 over 4 seconds gives 50 per second. A zero lifetime makes the rate
                // infinite, or NaN when max is also zero.
                emission.rateOverTime = fixStretchMax / fixStretchLifetime;
                // velocity
                ParticleSystem.VelocityOverLifetimeModule velocity = fixStretchPS.velocityOverLifetime;
                // Each axis picks a random speed between the min and max components.
                velocity.x = new ParticleSystem.MinMaxCurve(fixStretchMinSpeed.x, fixStretchMaxSpeed.x);
                velocity.y = new ParticleSystem.MinMaxCurve(fixStretchMinSpeed.y, fixStretchMaxSpeed.y);
                velocity.z = new ParticleSystem.MinMaxCurve(fixStretchMinSpeed.z, fixStretchMaxSpeed.z);
                // shape
                ParticleSystem.ShapeModule shape = fixStretchPS.shape;
                // OnUpdate reads scale.y back from this shape to offset the emitter.
                shape.scale = this.fixStretchEmitterScale;
            }

            this.tanStretchLifetime = tanStretchLifetime;
            this.tanStretchMax = tanStretchMax;
            this.tanStretchEmitterScale = tanStretchEmitterScale;
            this.tanStretchMinSpeed = tanStretchMinSpeed;
            this.tanStretchMaxSpeed = tanStretchMaxSpeed;
            this.tanStretchRadius = tanStretchRadius;
            this.tanStretchDistance = tanStretchDistance;
            this.tanStretchPhi = tanStretchPhi;
            this.tanStretchTheta = tanStretchTheta;
            if (tanStretchPS)
            {
                // main
                ParticleSystem.MainModule main = tanStretchPS.main;
                main.startLifetime = tanStretchLifetime;
                main.maxParticles = tanStretchMax;
                // emission
                ParticleSystem.EmissionModule emission = tanStretchPS.emission;
                // Uses the same max / lifetime rate rule as the fixed streaks.
                emission.rateOverTime = tanStretchMax / tanStretchLifetime;
                // velocity
                ParticleSystem.VelocityOverLifetimeModule velocity = tanStretchPS.velocityOverLifetime;
                velocity.x = new ParticleSystem.MinMaxCurve(tanStretchMinSpeed.x, tanStretchMaxSpeed.x);
                velocity.y = new ParticleSystem.MinMaxCurve(tanStretchMinSpeed.y, tanStretchMaxSpeed.y);
                velocity.z = new ParticleSystem.MinMaxCurve(tanStretchMinSpeed.z, tanStretchMaxSpeed.z);
                // shape
                ParticleSystem.ShapeModule shape = tanStretchPS.shape;
                shape.scale = tanStretchEmitterScale;
            }

            this.pieceTint = pieceTint;
            if (snowPieceMat)
            {
                snowPieceMat.SetColor(UNIFORM_MODULATE_COLOR, pieceTint);
            }
            this.pieceLifetime = pieceLifetime;
            this.pieceMax = pieceMax;
            this.pieceEmitterScale = pieceEmitterScale;
            this.pieceMinSpeed = pieceMinSpeed;
            this.pieceMaxSpeed = pieceMaxSpeed;
            this.pieceEmitterScale = pieceEmitterScale;
            this.pieceRadius = pieceRadius;
            this.pieceDistance = pieceDistance;
            this.pieceDirectionPhi = pieceDirectionPhi;
            this.pieceDirectionTheta = pieceDirectionTheta;
            if (piecePS)
            {
                // main
                ParticleSystem.MainModule main = piecePS.main;
                main.startLifetime = pieceLifetime;
                main.maxParticles = pieceMax;
                // Replaces the zero start speed set in InternalInit with a random range.
                main.startSpeed = new ParticleSystem.MinMaxCurve(pieceMinSpeed, pieceMaxSpeed);
                // emission
                ParticleSystem.EmissionModule emission = piecePS.emission;
                emission.rateOverTime = pieceMax / pieceLifetime;
                // shape
                ParticleSystem.ShapeModule shape = piecePS.shape;
                shape.scale = pieceEmitterScale;
            }
        }
    }
}
