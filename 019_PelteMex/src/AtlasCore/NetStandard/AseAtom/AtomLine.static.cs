namespace PelteMex.AtlasCore.NetStandard.AseAtom;

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
[System.Runtime.CompilerServices.CompilerGenerated]
public class AtomLineRef
{
    private static System.Resources.ResourceManager resourceMan;

    private static System.Globalization.CultureInfo resourceCulture;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal AtomLineRef()
    {
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if ((resourceMan == null))
            {
                System.Resources.ResourceManager temp = new("PelteMex.AtlasCore.NetStandard.AseAtom.AtomLineRef", typeof(AtomLineRef).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public static System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    public static string MoveLine3_DescriptionKey
    {
        get
        {
            return ResourceManager.GetString("MoveLine3_DescriptionKey", resourceCulture);
        }
    }

    public static string MoveLine3_end_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine3_end_desc", resourceCulture);
        }
    }

    public static string MoveLine3_object_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine3_object_desc", resourceCulture);
        }
    }

    public static string MoveLine3_start_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine3_start_desc", resourceCulture);
        }
    }

    public static string MoveLine5_DescriptionKey
    {
        get
        {
            return ResourceManager.GetString("MoveLine5_DescriptionKey", resourceCulture);
        }
    }

    public static string MoveLine5_object_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine5_object_desc", resourceCulture);
        }
    }

    public static string MoveLine5_x1_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine5_x1_desc", resourceCulture);
        }
    }

    public static string MoveLine5_x2_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine5_x2_desc", resourceCulture);
        }
    }

    public static string MoveLine5_y1_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine5_y1_desc", resourceCulture);
        }
    }

    public static string MoveLine5_y2_desc
    {
        get
        {
            return ResourceManager.GetString("MoveLine5_y2_desc", resourceCulture);
        }
    }

    public static string NewLine1_DescriptionKey
    {
        get
        {
            return ResourceManager.GetString("NewLine1_DescriptionKey", resourceCulture);
        }
    }

    public static string NewLine1_name_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine1_name_desc", resourceCulture);
        }
    }

    public static string NewLine3_DescriptionKey
    {
        get
        {
            return ResourceManager.GetString("NewLine3_DescriptionKey", resourceCulture);
        }
    }

    public static string NewLine3_end_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine3_end_desc", resourceCulture);
        }
    }

    public static string NewLine3_name_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine3_name_desc", resourceCulture);
        }
    }

    public static string NewLine3_start_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine3_start_desc", resourceCulture);
        }
    }

    public static string NewLine5_DescriptionKey
    {
        get
        {
            return ResourceManager.GetString("NewLine5_DescriptionKey", resourceCulture);
        }
    }

    public static string NewLine5_name_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine5_name_desc", resourceCulture);
        }
    }

    public static string NewLine5_x1_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine5_x1_desc", resourceCulture);
        }
    }

    public static string NewLine5_x2_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine5_x2_desc", resourceCulture);
        }
    }

    public static string NewLine5_y1_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine5_y1_desc", resourceCulture);
        }
    }

    public static string NewLine5_y2_desc
    {
        get
        {
            return ResourceManager.GetString("NewLine5_y2_desc", resourceCulture);
        }
    }

    public static string this_DescriptionKey
    {
        get
        {
            return ResourceManager.GetString("this_DescriptionKey", resourceCulture);
        }
    }
}
