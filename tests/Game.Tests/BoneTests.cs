/*
 * Builds small scenes of GameObjects and steps the stubbed engine with EngineHost to check dynamic
 * bone chains, their sphere, capsule and face collisions, the MathUtils geometry routines, a
 * Bezier path, a curve asset, struct byte conversion and the mouse and keyboard helpers. Chain
 * makes a hanging bone hierarchy, Controller wraps roots in a DynamicBoneController, and Tip and
 * Private read results back from the lowest bone or from private fields. Positions are compared
 * with AssertNear, since the simulation runs in floats over fixed frame steps.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BoneTests : Scene
    {
        /// <summary>
        /// Passes when actual lies in the closed range expected ± tolerance: with the default 0.01,
        /// AssertNear(1f, 1.009f) passes and AssertNear(1f, 1.02f) fails.
        /// </summary>
        static void AssertNear(float expected, float actual, float tolerance = 0.01f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

        /// <summary>A chain of bones one unit apart, hanging down from its root.</summary>
        static Transform Chain(string name, Vector3 at, int bones)
        {
            var root = new GameObject(name).transform;
            root.position = at;
            var parent = root;
            // The root counts as the first bone, so the loop starts at 1: bones = 3 gives the root
            // at the given point, then name1 and name2 one and two units below it.
            for (int i = 1; i < bones; i++)
            {
                var bone = new GameObject(name + i).transform;
                // Parenting comes before localPosition is set, so the (0, -1, 0) offset is taken
                // in the parent's space.
                bone.parent = parent;
                bone.localPosition = new Vector3(0, -1, 0);
                parent = bone;
            }
            return root;
        }

        static DynamicBoneController Controller(bool faces, params Transform[] roots)
        {
            var go = new GameObject("bones");
            // Deactivating first makes the component's activation wait for SetActive(true), after
            // the face flag and root list are filled in.
            go.SetActive(false);
            var controller = go.AddComponent<DynamicBoneController>();
            controller.mUseTriangleCollider = faces;
            controller.mRootPointTransforms.AddRange(roots);
            go.SetActive(true);
            return controller;
        }

        static Transform Tip(Transform root) { while (root.childCount > 0) root = root.GetChild(0); return root; }

        /// <summary>
        /// Reads a non-public instance field by reflection; a misspelt name makes GetField return
        /// null and the cast line throw.
        /// </summary>
        static T Private<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        [Fact]
        public void ControllerPutsABoneOnEachRootAndClearsThem()
        {
            var a = Chain("a", Vector3.zero, 3);
            var b = Chain("b", Vector3.right, 2);
            var controller = Controller(false, a, b);

            var bones = controller.GetDyBones();
            Assert.Equal(2, bones.Count);
            Assert.Same(bones[0], a.GetComponent<DynamicBone>());
            Assert.Same(b, bones[1].m_Root);
            // Three bones in chain a give three particles, and the root particle's child is the
            // particle at index 1.
            Assert.Equal(3, bones[0].m_Particles.Count);
            Assert.Equal(1, bones[0].m_Particles[0].m_ChildIndex);

            var c = Chain("c", Vector3.left, 2).gameObject.AddComponent<DynamicBone>();
            c.m_Root = c.transform;
            // AddDyBone also records c's root, so both the bone list and the root list grow from 2
            // to 3.
            controller.AddDyBone(c);
            Assert.Equal(3, controller.GetDyBones().Count);
            Assert.Equal(3, controller.mRootPointTransforms.Count);

            controller.ClearBoneScript();
            EngineHost.RunFrame();
            Assert.Empty(controller.GetDyBones());
            Assert.Empty(controller.mRootPointTransforms);
            Assert.Null(a.GetComponent<DynamicBone>());
        }

        [Fact]
        public void ChildBonesLagSwingBackAndSagUnderGravity()
        {
            var swing = Chain("swing", Vector3.zero, 3);
            var controller = Controller(false, swing);
            EngineHost.RunFrame();

            swing.position = Vector3.right;
            EngineHost.RunFrame();
            // One frame after a one unit move the tip trails behind, its x no more than 0.9.
            Assert.InRange(Tip(swing).position.x, 0f, 0.9f);
            EngineHost.RunFrames(60);
            // After 60 frames the chain hangs straight under the moved root: x back at 1 and the
            // tip two one-unit bones down, at y = -2.
            AssertNear(1f, Tip(swing).position.x, 0.05f);
            AssertNear(-2f, Tip(swing).position.y, 0.05f);

            // Disabled, the bones follow the root rigidly, so the tip reaches x = 3 in a single
            // frame.
            controller.SetEnable(false);
            swing.position = new Vector3(3, 0, 0);
            EngineHost.RunFrame();
            AssertNear(3f, Tip(swing).position.x, 0.05f);

            var hang = Chain("hang", Vector3.zero, 2);
            // The only child is turned sideways, one unit along x, so the gravity set below has
            // something to pull down.
            hang.GetChild(0).localPosition = new Vector3(1, 0, 0);
            var bone = hang.gameObject.AddComponent<DynamicBone>();
            bone.m_Root = hang;
            bone.m_Template = ScriptableObject.CreateInstance<DynamicBoneTemplateAsset>();
            bone.m_Template._Gravity = new Vector3(0, -100, 0);
            var sagging = Controller(false);
            sagging.AddDyBone(bone);
            EngineHost.RunFrames(30);
            // The tip sinks below -0.2 yet stays one unit from the root, so the bone keeps its
            // length.
            Assert.True(Tip(hang).position.y < -0.2f, Tip(hang).position.ToString());
            AssertNear(1f, (Tip(hang).position - hang.position).magnitude);
        }

        /// <summary>
        /// Each row is a quality level with the loop and collider counts SetQuality should leave in
        /// the bone's private fields.
        /// </summary>
        [Theory]
        [InlineData(DyBoneQuality.Low, 1, 1)]
        [InlineData(DyBoneQuality.Middle, 3, 1)]
        [InlineData(DyBoneQuality.High, 3, 3)]
        public void QualitySetsLoopAndColliderCounts(DyBoneQuality quality, int loops, int colliders)
        {
            var controller = Controller(false, Chain("q", Vector3.zero, 2));
            controller.SetQuality(quality);
            var bone = controller.GetDyBones()[0];
            Assert.Equal(loops, Private<int>(bone, "mLoopCount"));
            Assert.Equal(colliders, Private<int>(bone, "mColliderCount"));
        }

        [Fact]
        public void SphereAndCapsulePushBonesOut()
        {
            var a = Chain("a", Vector3.zero, 2);
            var b = Chain("b", new Vector3(10, 0, 0), 2);
            var controller = Controller(false, a, b);

            var sphereGo = new GameObject("sphere");
            // The sphere centre is 0.4 right of a's tip at (0, -1, 0), inside the 0.5 radius, so
            // the tip starts overlapping it.
            sphereGo.transform.position = new Vector3(0.4f, -1, 0);
            var sphere = sphereGo.AddComponent<DyBoneSphereCollision>();
            sphere.Radius = 0.5f;
            sphere.Reset();
            controller.GetDyBones()[0].m_Colliders.Add(sphere);

            var capsuleGo = new GameObject("capsule");
            capsuleGo.transform.position = new Vector3(10.4f, -1, 0);
            var capsule = capsuleGo.AddComponent<DyBoneCapsuleCollision>();
            capsule.Radius = 0.5f;
            capsule.Height = 2f;
            // Lying along z, the capsule's axis also passes 0.4 right of b's tip at (10, -1, 0).
            capsule.SetDirection(CollisionDirection.Z);
            capsule.Reset();
            controller.GetDyBones()[1].m_Colliders.Add(capsule);

            EngineHost.RunFrames(20);
            // After 20 frames the tip is outside the sphere, 0.49 allowing for float error, and
            // pushed left, away from the centre.
            Assert.True((Tip(a).position - sphereGo.transform.position).magnitude > 0.49f);
            Assert.True(Tip(a).position.x < -0.05f);
            Assert.True(Tip(b).position.x < 9.95f);
            AssertNear(1f, (Tip(b).position - b.position).magnitude);
            // (5, 5, 5) is far from both shapes, so neither reports a hit for a point of radius
            // 0.1.
            var far = new Vector3(5, 5, 5);
            Assert.False(sphere.ColliderByPoint(ref far, 0.1f));
            Assert.False(capsule.ColliderByPoint(ref far, 0.1f));
        }

        [Fact]
        public void FacesBetweenChainsReportAndCacheHits()
        {
            // Two three-bone chains one unit apart with faces on; after one frame particle 1 of
            // chain a lists face 0 among its collision faces.
            var controller = Controller(true, Chain("a", Vector3.zero, 3), Chain("b", Vector3.right, 3));
            EngineHost.RunFrame();
            var particles = controller.GetDyBones()[0].m_Particles;
            Assert.Contains(0, particles[1].m_CollisionFaceIdxs);

            var go = new GameObject("sphere");
            // The sphere sits 0.1 in front of the z = 0 plane the chains lie in; with radius 0.3
            // it reaches 0.2 past it, hence dist 0.2 and a normal along z.
            go.transform.position = new Vector3(0.5f, -0.5f, 0.1f);
            var sphere = go.AddComponent<DyBoneSphereCollision>();
            sphere.Radius = 0.3f;
            sphere.Reset();
            sphere.RefreshBounds();

            Vector3 normal = Vector3.zero;
            float dist = 0;
            Assert.True(controller.CheckFaceCollider(sphere, 0, ref normal, ref dist));
            AssertNear(0.2f, dist);
            AssertNear(1f, Mathf.Abs(normal.normalized.z));

            // Moved far away, the sphere still gets the same 0.2 for face 0, the hit cached from
            // the call above, while face 1, never checked, and the out-of-range face 99 give
            // false.
            go.transform.position = new Vector3(50, 0, 0);
            sphere.RefreshBounds();
            normal = Vector3.zero;
            dist = 0;
            Assert.True(controller.CheckFaceCollider(sphere, 0, ref normal, ref dist));
            AssertNear(0.2f, dist);
            Assert.False(controller.CheckFaceCollider(sphere, 1, ref normal, ref dist));
            Assert.False(controller.CheckFaceCollider(sphere, 99, ref normal, ref dist));

            // Clearing the face data drops the cached hit, so face 0 now answers for the far
            // sphere.
            controller.ClearFaceColliderData();
            Assert.False(controller.CheckFaceCollider(sphere, 0, ref normal, ref dist));
        }

        [Fact]
        public void GeometryLibraryFindsClosestPointsWeightsAndHits()
        {
            Vector3 a = Vector3.zero, b = new Vector3(2, 0, 0), c = new Vector3(0, 2, 0);
            // A point above the interior drops straight down, a point past b snaps to vertex b,
            // and (2, 2, 0) lands on the middle of edge bc, the line x + y = 2.
            Assert.Equal(new Vector3(0.5f, 0.5f, 0), MathUtils.ClosestPoint(a, b, c, new Vector3(0.5f, 0.5f, 3)));
            Assert.Equal(b, MathUtils.ClosestPoint(a, b, c, new Vector3(5, -1, 0)));
            Assert.Equal(new Vector3(1, 1, 0), MathUtils.ClosestPoint(a, b, c, new Vector3(2, 2, 0)));

            FeatureCode code = FeatureCode.FC_UNDEFINED;
            float s = 0, t = 0;
            // (-1, -1, 0) lies beyond vertex a, so the nearest feature is vertex 0; a point above
            // the interior is nearest the face.
            MathUtils.GetClosestPoint2Triangle(new Vector3(-1, -1, 0), a, b, c, ref code, ref s, ref t);
            Assert.Equal(FeatureCode.FC_VERTEX0, code);
            MathUtils.GetClosestPoint2Triangle(new Vector3(0.5f, 0.5f, 1), a, b, c, ref code, ref s, ref t);
            Assert.Equal(FeatureCode.FC_FACE, code);

            // For (0.5, 0.5, 0) the weights of b and c are x / 2 and y / 2, 0.25 each, leaving 0.5
            // for a.
            var uvw = MathUtils.BarycentricUVW(a, b, c, new Vector3(0.5f, 0.5f, 0));
            AssertNear(0.5f, uvw.x);
            AssertNear(0.25f, uvw.y);
            AssertNear(0.25f, uvw.z);

            float u, v;
            // A line from z = 3 heading down the z axis meets the triangle 3 away; from (5, 5, 3)
            // it misses and gives positive infinity.
            AssertNear(3f, MathUtils.IntersectLineTri(new Vector3(0.5f, 0.5f, 3), Vector3.back, a, b, c, out u, out v));
            Assert.Equal(float.PositiveInfinity, MathUtils.IntersectLineTri(new Vector3(5, 5, 3), Vector3.back, a, b, c, out u, out v));

            float lu = 0, lv = 0;
            // The nearest point on the first segment is its midpoint (1, 0, 0), so lu is 0.5 and
            // the squared distance 1.
            AssertNear(1f, MathUtils.GetDistanceOfSegment2SegmentSquared(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(1, -1, 1), new Vector3(0, 2, 0), ref lu, ref lv));
            AssertNear(0.5f, lu);
            // The second segment now runs along y at x = 1, z = 1, straight above (1, 0, 0), one
            // unit off.
            AssertNear(1f, MathUtils.Distance(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(1, -1, 1), new Vector3(1, 1, 1), ref lu, ref lv));

            // The fast routines approximate, so they get wider tolerances than the default.
            AssertNear(0.5f, MathUtils.InverseSqrtFast(4f), 0.005f);
            AssertNear(3f, MathUtils.SqrtFast(9f), 0.02f);
        }

        /// <summary>
        /// Sequential layout fixes the order, an int then a float, so StructToBytes yields 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Packet { public int id; public float value; }

        [Fact]
        public void BezierPathCurveAssetAndStructBytes()
        {
            var bezier = new GameObject("path").AddComponent<Bezier>();
            bezier.transform.position = new Vector3(0, 1, 0);
            // With the object at (0, 1, 0) the 51 points run from (-5, 1, 0) to (5, 1, 0), index
            // 25 at the object's own position.
            bezier.CalculatePath();
            var points = Private<Vector3[]>(bezier, "pathPoints");
            Assert.Equal(51, points.Length);
            Assert.Equal(new Vector3(-5, 1, 0), points[0]);
            Assert.Equal(new Vector3(5, 1, 0), points[50]);
            Assert.Equal(new Vector3(0, 1, 0), points[25]);

            var curve = ScriptableObject.CreateInstance<CurveData>();
            curve.cname = "fade";
            curve.curve = AnimationCurve.Linear(0, 0, 1, 2);
            AssertNear(1f, curve.curve.Evaluate(0.5f));

            var bytes = StructOperateHelper.StructToBytes(new Packet { id = 7, value = 1.5f });
            Assert.Equal(8, bytes.Length);
            var back = (Packet)StructOperateHelper.ByteToStruct(bytes, typeof(Packet));
            Assert.Equal(7, back.id);
            Assert.Equal(1.5f, back.value);
            // Four bytes are too few for the 8-byte Packet, so ByteToStruct returns null.
            Assert.Null(StructOperateHelper.ByteToStruct(new byte[4], typeof(Packet)));
        }

        [Fact]
        public void InputHelpersSpinTurnAndMove()
        {
            var model = new GameObject("model").AddComponent<ModelRotateHelp>();
            EngineHost.RunFrame();
            AssertNear(2f, model.transform.eulerAngles.y);
            model.EnableRotate(false);
            Input.SetKey(KeyCode.Mouse0, true);
            Input.mousePosition = new Vector3(300, 0, 0);
            EngineHost.RunFrame();
            Input.mousePosition = new Vector3(310, 0, 0);
            EngineHost.RunFrame();
            // 352 is -8 wrapped into 0 to 360: the 2 degrees of the first frame less 10 for the 10
            // pixel drag.
            AssertNear(352f, model.transform.eulerAngles.y);
            Input.SetKey(KeyCode.Mouse0, false);

            var camGo = new GameObject("Main Camera");
            camGo.tag = "MainCamera";
            camGo.AddComponent<Camera>();
            var look = new GameObject("look").AddComponent<MouseLook>();
            Input.SetKey(KeyCode.Mouse1, true);
            Input.SetKey(KeyCode.W, true);
            Input.SetAxis("Mouse X", 1f);
            EngineHost.RunFrame();
            Assert.True(InputCtrl.GetInstance().mouse_button_down1);
            Assert.True(InputCtrl.GetInstance().KeyPress_W);
            AssertNear(10f, look.transform.localEulerAngles.y);
            // One frame with W held moves the camera 50 times the frame step along z, while Mouse
            // X of 1 with the right button turns the look object 10 degrees.
            AssertNear(50f * EngineHost.FrameStep, camGo.transform.position.z);

            Input.SetKey(KeyCode.W, false);
            Input.SetKey(KeyCode.Mouse1, false);
            EngineHost.RunFrame();
            Assert.False(InputCtrl.GetInstance().KeyPress_W);
            Assert.False(InputCtrl.GetInstance().mouse_button_down1);
            EngineHost.RunFrame();
            // Mouse X is still 1, but with the right button up the yaw stays at 10.
            AssertNear(10f, look.transform.localEulerAngles.y);
        }
    }
}
