using UnityEngine;

[System.Serializable]
public struct MaybeBool {
    /// <summary>
    /// useValue false means "no value" and value is then ignored.
    /// </summary>
    public bool useValue;
    public bool value;
    public MaybeBool(bool b) {
        this.value = b;
        this.useValue = true;
    }
}

[System.Serializable]
public struct MaybeInt {
    public bool useValue;
    public int value;
    public MaybeInt(int i) {
        this.value = i;
        this.useValue = true;
    }

    // NOTE there's a weird windows C# bug that prevents us from making this
    // explicit; we don't actually lose when we make it implicit lmao
    public static implicit operator int?(MaybeInt i) =>
        i.useValue ? i.value : default(int?);
}

[System.Serializable]
public struct MaybeFloat {
    public bool useValue;
    public float value;
    public MaybeFloat(float f) {
        this.value = f;
        this.useValue = true;
    }

    // NOTE there's a weird windows C# bug that prevents us from making this
    // explicit; we don't actually lose when we make it implicit lmao
    public static implicit operator float?(MaybeFloat f) =>
        f.useValue ? f.value : default(float?);
}

[System.Serializable]
public struct MaybeColor {
    public bool useValue;
    public Color value;
    public MaybeColor(Color i) {
        this.value = i;
        this.useValue = true;
    }

    // NOTE there's a weird windows C# bug that prevents us from making this
    // explicit; we don't actually lose when we make it implicit lmao
    public static implicit operator Color?(MaybeColor c) =>
        c.useValue ? c.value : default(Color?);
}

[System.Serializable]
public struct MaybeVector2 {
    public MaybeFloat x;
    public MaybeFloat y;

    public MaybeVector2(Vector2 v)
    {
        this.x = new MaybeFloat(v.x);
        this.y = new MaybeFloat(v.y);
    }

    public MaybeVector2(float x, float y)
    {
        this.x = new MaybeFloat(x);
        this.y = new MaybeFloat(y);
    }

    /// <summary>
    /// Each component without a value takes the component from v.
    /// </summary>
    public Vector2 Mask(Vector2 v) => new Vector2(
        x.useValue ? x.value : v.x,
        y.useValue ? y.value : v.y
    );
}

[System.Serializable]
public struct MaybeVector3 {
    public MaybeFloat x;
    public MaybeFloat y;
    public MaybeFloat z;

    public MaybeVector3(Vector3 v)
    {
        this.x = new MaybeFloat(v.x);
        this.y = new MaybeFloat(v.y);
        this.z = new MaybeFloat(v.z);
    }

    public MaybeVector3(float x, float y, float z)
    {
        this.x = new MaybeFloat(x);
        this.y = new MaybeFloat(y);
        this.z = new MaybeFloat(z);
    }

    /// <summary>
    /// For example, only y set to 2 turns (1, 5, 3) into (1, 2, 3).
    /// </summary>
    public Vector3 Mask(Vector3 v) => new Vector3(
        x.useValue ? x.value : v.x,
        y.useValue ? y.value : v.y,
        z.useValue ? z.value : v.z
    );
}
