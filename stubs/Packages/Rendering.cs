// Stand-in for Unity's render pipeline volumes: a profile holds components whose parameters can
// be overridden.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;
        public VolumeParameter(T value) => this.value = value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// The min and max are ignored here, so the value is never clamped, unlike Unity's
        /// ClampedFloatParameter, which keeps its value within that range.
        /// </summary>
        public ClampedFloatParameter(float value, float min, float max) : base(value) { }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value) { }
    }

    public class VolumeComponent { }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Vignette : VolumeComponent
    {
        public ColorParameter color = new(Color.black);
        public ClampedFloatParameter intensity = new(0, 0, 1);
        public ClampedFloatParameter smoothness = new(0.2f, 0.01f, 1);
    }
}
