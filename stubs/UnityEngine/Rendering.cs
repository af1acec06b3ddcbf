// Stand-in for the game engine (UnityEngine): cameras, materials, shaders, renderers, meshes,
// particles and textures keep plain values and draw nothing; Rigidbody moves by its velocity in
// the fixed step (no other physics); AnimationCurve evaluates its keys linearly.
using System.Collections.Generic;

namespace UnityEngine {
  public class Camera : Behaviour {
    public float orthographicSize = 5;
    public bool orthographic;
    public RenderTexture targetTexture;
    public Rect rect = new Rect(0, 0, 1, 1);

    // The first enabled camera tagged "MainCamera".
    public static Camera main {
      get {
        foreach (Camera c in FindObjectsOfType<Camera>()) {
          if (c.enabled && c.gameObject.CompareTag("MainCamera")) {
            return c;
          }
        }
        return null;
      }
    }

    public float aspect {
      get { return Screen.height == 0 ? 1 : (float) Screen.width / Screen.height; }
    }

    public void Render() {
    }
  }

  public class Shader : Object {
    static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

    // One shader for each name, as the engine's shaders are assets.
    public static Shader Find(string name) {
      Shader s;
      if (!shaders.TryGetValue(name, out s)) {
        shaders[name] = s = new Shader { name = name };
      }
      return s;
    }
  }

  public class Texture : Object {
    public int width, height;
  }

  public class Texture2D : Texture {
    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
    }
  }

  public class RenderTexture : Texture {
    /// <summary>
    /// The depth argument is ignored in this stub, while the engine's RenderTexture keeps it as its
    /// depth buffer setting.
    /// </summary>
    public RenderTexture(int width, int height, int depth) {
      this.width = width;
      this.height = height;
    }
  }

  public class Material : Object {
    public Shader shader;
    public Vector2 mainTextureOffset;

    public Material(Shader shader) {
      this.shader = shader;
      name = shader != null ? shader.name : "";
    }

    public Material(Material source) {
      shader = source.shader;
      mainTextureOffset = source.mainTextureOffset;
      name = source.name;
      values = new System.Collections.Generic.Dictionary<string, object>(source.values);
    }

    readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();

    // The shader's properties are kept, as the renderer would read them.
    public void SetFloat(string name, float value) { values[name] = value; }
    public float GetFloat(string name) { object v; return values.TryGetValue(name, out v) ? (float) v : 0; }
    public void SetColor(string name, Color value) { values[name] = value; }
    public Color GetColor(string name) { object v; return values.TryGetValue(name, out v) ? (Color) v : new Color(); }
  }

  public class Renderer : Component {
    public bool enabled = true;
    public Material sharedMaterial;
    Material instance;

    // As the engine does, the first use of material makes the renderer its own copy.
    public Material material {
      get {
        if (instance == null && sharedMaterial != null) {
          instance = sharedMaterial = new Material(sharedMaterial);
        }
        return instance;
      }
      set { instance = sharedMaterial = value; }
    }

    public bool isVisible {
      // This stub reports visible whenever the renderer is enabled and active, whereas the
      // engine's isVisible is true only while some camera actually sees the renderer.
      get { return enabled && gameObject.activeInHierarchy; }
    }
  }

  public class MeshRenderer : Renderer {
  }

  public class Mesh : Object {
    public Vector3[] vertices = new Vector3[0];
    public Color[] colors = new Color[0];
  }

  public class MeshFilter : Component {
    public Mesh sharedMesh;

    public Mesh mesh {
      // This stub hands back the shared mesh itself, while the engine's mesh getter makes the
      // filter its own copy on first use, so that edits here also change every other user of the
      // shared mesh.
      get { return sharedMesh; }
      set { sharedMesh = value; }
    }
  }

  public class ParticleSystem : Component {
    public bool isPlaying { get; private set; }

    public void Play() {
      isPlaying = true;
    }

  }

  public class Rigidbody : Component {
    public Vector3 velocity;
    public bool isKinematic;
    public bool useGravity = true;
  }

  public struct Keyframe {
    public float time, value;

    public Keyframe(float time, float value) {
      this.time = time;
      this.value = value;
    }
  }

  public class AnimationCurve {
    public Keyframe[] keys;

    public float Evaluate(float time) {
      if (keys == null || keys.Length == 0) {
        return 0;
      }
      if (time <= keys[0].time) {
        return keys[0].value;
      }
      for (int i = 1; i < keys.Length; i++) {
        if (time <= keys[i].time) {
          Keyframe a = keys[i - 1], b = keys[i];
          return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
        }
      }
      return keys[keys.Length - 1].value;
    }
  }
}
