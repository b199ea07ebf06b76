// Stands in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, the Android bridge,
// Profiler and Assert.
using System;

namespace UnityEngine
{
    /// <summary>A UI root; keeps its settings.</summary>
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
    }

    /// <summary>Alpha and input switches for a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>The draw data of a UI graphic: keeps its alpha.</summary>
    public sealed class CanvasRenderer : Component
    {
        float mAlpha = 1f;

        public void SetAlpha(float alpha)
        {
            mAlpha = alpha;
        }
    }

    /// <summary>Screen and rectangle tests for UI, with the rectangle taken in world space.</summary>
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            float depth = (rect.position - cam.transform.position).magnitude;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth));
            return true;
        }
    }

    /// <summary>A Java object on Android; there is no Java VM here, so every call fails as off-device Unity does.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new Exception("AndroidJavaObject: " + className + " needs an Android device");
        }

        internal AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            throw new Exception("AndroidJavaObject." + methodName + " needs an Android device");
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            throw new Exception("AndroidJavaObject." + methodName + " needs an Android device");
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            throw new Exception("AndroidJavaObject." + fieldName + " needs an Android device");
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            throw new Exception("AndroidJavaObject." + fieldName + " needs an Android device");
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new Exception("AndroidJavaClass: " + className + " needs an Android device");
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>The engine profiler (named through an alias only).</summary>
    public static class Profiler
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Assertions that throw when they fail.</summary>
    public static class Assert
    {
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            Object o = value as Object;
            if (value == null || (o is Object && o == null))
            {
                throw new AssertionException("Value was Null", message);
            }
        }
    }

    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage != null ? userMessage + "\n" + message : message)
        {
        }
    }
}
