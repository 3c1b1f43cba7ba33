// Stand-in for Unity's Input System: the keys the plug-in reads. `KeyControl.Press` is the stand-in's own.
namespace UnityEngine.InputSystem;

public class KeyControl
{
    public bool wasPressedThisFrame { get; private set; }
    public void Press() => wasPressedThisFrame = true; // for the next frame
    internal void Release() => wasPressedThisFrame = false;
}

public class Keyboard
{
    public static Keyboard current { get; } = new Keyboard();
    public readonly KeyControl pageUpKey = new KeyControl(), pageDownKey = new KeyControl(), homeKey = new KeyControl();
    internal void Release() { pageUpKey.Release(); pageDownKey.Release(); homeKey.Release(); }
}
