/*
 * Defines the messages exchanged in a collaboration session and how they become bytes and back.
 * Every message derives from Collaboration_MessageA, and each subclass constructor stamps msgType
 * with its kind. toBytes and toMessage round-trip a message through BinaryFormatter, and
 * deserialization resolves every type through CollaborationSerializationBinder, which refuses
 * anything outside an allow-list. Nested model data travels as a separately serialized byte array
 * through getModelData and setModelData, read with the same binder. Transforms are flattened into
 * Collaboration_MatrixData-style float arrays by Collaboration_Matrix4x4, and
 * Collaboration_MessageW pairs a received message with the handler it arrived on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// A single shared instance is enough because the binder holds no state.
/// </summary>
public sealed class CollaborationSerializationBinder : SerializationBinder
{
    public static readonly CollaborationSerializationBinder Instance = new CollaborationSerializationBinder();

    /// <summary>
    /// First loads the named assembly and looks the type up in it; if loading throws or the type is
    /// missing, it falls back to Type.GetType with an assembly-qualified name. A type that is still
    /// unresolved, or that fails IsAllowed, throws SerializationException, which aborts the whole
    /// Deserialize call.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type;
        try
        {
            type = System.Reflection.Assembly.Load(assemblyName).GetType(typeName);
        }
        catch
        {
            type = null;
        }

        if (type == null)
            type = Type.GetType(typeName + ", " + assemblyName);
        if (type == null || !IsAllowed(type))
            throw new SerializationException("Type is not allowed: " + typeName);
        return type;
    }

    /// <summary>
    /// Checked recursively: arrays by their element type, generic types by every type argument and
    /// then by their open definition. For example, List&lt;int&gt; passes, because int is primitive
    /// and List&lt;&gt; is in System.Collections.Generic of the core library. Dictionary&lt;string,
    /// Action&gt; fails, because Action is a delegate.
    /// </summary>
    private static bool IsAllowed(Type type)
    {
        if (type.IsArray)
            return IsAllowed(type.GetElementType());
        if (type.IsGenericType)
        {
            foreach (var argument in type.GetGenericArguments())
                if (!IsAllowed(argument))
                    return false;
            type = type.GetGenericTypeDefinition();
        }

        // Delegates are rejected before the assembly check, so even a delegate declared alongside
        // the message types is refused.
        if (typeof(Delegate).IsAssignableFrom(type))
            return false;
        if (type.Assembly == typeof(Collaboration_MessageA).Assembly)
            return true;
        if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
            type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
            return true;
        // Only generic collections from the core library's System.Collections.Generic namespace
        // are admitted; other namespaces of that assembly fall through to false.
        if (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic")
            return true;
        // Admits Unity structs such as Vector3 or Matrix4x4, while Unity reference types are
        // refused.
        return type.Namespace == "UnityEngine" && type.IsValueType;
    }
}

[Serializable]
public class Collaboration_MessageA
{
    /// <summary>
    /// Identifies the concrete message kind; each subclass constructor sets it, so it matches the
    /// runtime type unless changed afterwards.
    /// </summary>
    public CollaborationMsgT msgType;
    public string initiatorId;

    public int state;
    /// <summary>
    /// Starts at -1 on every message until something assigns it.
    /// </summary>
    public int msgUID = -1;

    /// <summary>
    /// BinaryFormatter records the runtime type, so the fields of the actual subclass are
    /// serialized, not only the base fields.
    /// </summary>
    public static byte[] toBytes(Collaboration_MessageA msg)
    {
        var bf = new BinaryFormatter();

        using var ms = new MemoryStream();
        bf.Serialize(ms, msg);

        return ms.ToArray();
    }

    /// <summary>
    /// Returns null through the as-cast when the root object is not a Collaboration_MessageA. A
    /// disallowed type anywhere in the graph throws from the binder instead.
    /// </summary>
    public static Collaboration_MessageA toMessage(byte[] bytes)
    {
        var bf = new BinaryFormatter();
        bf.Binder = CollaborationSerializationBinder.Instance;

        using var ms = new MemoryStream(bytes);
        return bf.Deserialize(ms) as Collaboration_MessageA;
    }
}

/// <summary>
/// Not marked Serializable and never sent; it only couples an incoming message with the handler it
/// came from.
/// </summary>
public class Collaboration_MessageW
{
    public CollaborationClientHandler handler;
    public Collaboration_MessageA messageA;

    public Collaboration_MessageW(CollaborationClientHandler handler, Collaboration_MessageA messageA)
    {
        this.handler = handler;
        this.messageA = messageA;
    }
}

// define messages

[Serializable]
public class Collaboration_AddBricks : Collaboration_MessageA
{
    /// <summary>
    /// Carried inline as structs; a part's own model data, if any, sits in its modelDataInBytes.
    /// </summary>
    public Collaboration_PartData[] parts;

    public Collaboration_AddBricks()
    {
        msgType = CollaborationMsgT.AddBricks;
    }
}

[Serializable]
public class Collaboration_ChangeBricksColor : Collaboration_MessageA
{
    /// <summary>
    /// The single colorCode applies to every uid listed.
    /// </summary>
    public int[] uids;

    public int colorCode;

    public Collaboration_ChangeBricksColor()
    {
        msgType = CollaborationMsgT.ChangeBricksColor;
    }
}

[Serializable]
public class Collaboration_Chat : Collaboration_MessageA
{
    public string builderName;

    public string chatString;
        
    public Collaboration_Chat()
    {
        msgType = CollaborationMsgT.Chat;
    }
}

[Serializable]
public class Collaboration_Connect : Collaboration_MessageA
{
    public Collaboration_Connect()
    {
        msgType = CollaborationMsgT.Connect;
    }
}

[Serializable]
public class Collaboration_CreateSubModel : Collaboration_MessageA
{
    public Collaboration_PartData newPart;

    public Collaboration_CreateSubModel()
    {
        msgType = CollaborationMsgT.CreateSubModel;
    }
}

[Serializable]
public class Collaboration_DeleteBricks : Collaboration_MessageA
{
    public int[] uid;

    public Collaboration_DeleteBricks()
    {
        msgType = CollaborationMsgT.DeleteBricks;
        state = 0;
    }
}

[Serializable]
public class Collaboration_DeleteSteps : Collaboration_MessageA
{
    public int[] uids;

    public Collaboration_DeleteSteps()
    {
        msgType = CollaborationMsgT.DeleteSteps;
    }
}

[Serializable]
public class Collaboration_EditAssembly : Collaboration_MessageA
{
    public int uid;
    public int luid;

    /// <summary>
    /// Holds a Collaboration_ModelData serialized on its own, filled by setModelData and read by
    /// getModelData.
    /// </summary>
    public byte[] modelDataInBytes;

    public Collaboration_EditAssembly()
    {
        msgType = CollaborationMsgT.EditAssembly;
        state = 0;
    }

    /// <summary>
    /// Uses the same allow-list binder as toMessage. A null modelDataInBytes makes the MemoryStream
    /// constructor throw ArgumentNullException, and a root of another type throws
    /// InvalidCastException.
    /// </summary>
    public Collaboration_ModelData getModelData()
    {
        var bf = new BinaryFormatter();
        bf.Binder = CollaborationSerializationBinder.Instance;

        using var ms = new MemoryStream(modelDataInBytes);
        return (Collaboration_ModelData)bf.Deserialize(ms);
    }

    /// <summary>
    /// Replaces modelDataInBytes with a fresh serialization of modelData.
    /// </summary>
    public void setModelData(Collaboration_ModelData modelData)
    {
        var bf = new BinaryFormatter();

        using var ms = new MemoryStream();
        bf.Serialize(ms, modelData);

        modelDataInBytes = ms.ToArray();
    }
}

[Serializable]
public class Collaboration_EditFlexibleElement : Collaboration_MessageA
{
    public int uid;

    public Collaboration_EditFlexibleElement()
    {
        msgType = CollaborationMsgT.EditFlexibleElement;
        state = 0;
    }
}

[Serializable]
public class Collaboration_EditSubModel : Collaboration_MessageA
{
    public int[] guids;

    public Collaboration_EditSubModel()
    {
        msgType = CollaborationMsgT.EditSubModel;
        state = 0;
    }
}

[Serializable]
public class Collaboration_EditSubModelEnd : Collaboration_MessageA
{
    public Collaboration_EditSubModelEnd()
    {
        msgType = CollaborationMsgT.EditSubModelEnd;
    }
}

[Serializable]
public class Collaboration_EndEditAssembly : Collaboration_MessageA
{
    public Collaboration_EndEditAssembly()
    {
        msgType = CollaborationMsgT.EndEditAssembly;
        state = 0;
    }
}

[Serializable]
public class Collaboration_EndEditFlexibleElement : Collaboration_MessageA
{
    public int uid;
    public int luid;

    /// <summary>
    /// Model data here is a string rather than the byte array that Collaboration_EditAssembly uses.
    /// </summary>
    public string modelData;

    public Collaboration_EndEditFlexibleElement()
    {
        msgType = CollaborationMsgT.EndEditFlexibleElement;
        state = 0;
    }
}

[Serializable]
public class Collaboration_InsertBrick : Collaboration_MessageA
{
    public Collaboration_PartData part;
    public int index;

    public Collaboration_InsertBrick()
    {
        msgType = CollaborationMsgT.InsertBrick;
    }
}

[Serializable]
public class Collaboration_InsertStep : Collaboration_MessageA
{
    public int luid;
    public int parentModelUid;
    public int uid;
    public int index;

    public Collaboration_InsertStep()
    {
        msgType = CollaborationMsgT.InsertStep;
    }
}

[Serializable]
public class Collaboration_JoinABuilder : Collaboration_MessageA
{
    public string builderName;

    public string[] builderNameArray;
    public string[] clientId;

    public Collaboration_JoinABuilder()
    {
        msgType = CollaborationMsgT.JoinABuilder;
    }
}

[Serializable]
public class Collaboration_LeaveABuilder : Collaboration_MessageA
{
    public string builderId;

    public Collaboration_LeaveABuilder()
    {
        msgType = CollaborationMsgT.LeaveABuilder;
    }
}

[Serializable]
public class Collaboration_LinkSubModel : Collaboration_MessageA
{
    public int partUid;
    public int newModelUid;
    public string newModelFileName;

    public Collaboration_LinkSubModel()
    {
        msgType = CollaborationMsgT.LinkSubModel;
    }
}

[Serializable]
public class Collaboration_LoadModel : Collaboration_MessageA
{
    public string contents;

    public string customPartsModelContents;
    public string customPartsConnContents;
    public string customPartsCollContents;

    /// <summary>
    /// Travels inside the outer message's own serialization, unlike the byte-array fields of other
    /// messages.
    /// </summary>
    public Collaboration_ModelData[] modelDatas;

    public Collaboration_LoadModel()
    {
        msgType = CollaborationMsgT.LoadModel;
    }
}

[Serializable]
public class Collaboration_MergeSteps : Collaboration_MessageA
{
    public int[] guid;

    public Collaboration_MergeSteps()
    {
        msgType = CollaborationMsgT.MergeSteps;
    }
}

[Serializable]
public class Collaboration_PartsOutSubModel : Collaboration_MessageA
{
    public Collaboration_PartData targetPart;
    public Collaboration_StepData[] steps;

    public bool isReleaseRecursively;
    public bool preserveSteps;

    public Collaboration_PartsOutSubModel()
    {
        msgType = CollaborationMsgT.PartsOutSubModel;
        state = 0;
    }
}

[Serializable]
public class Collaboration_RenameSubModel : Collaboration_MessageA
{
    public int modelGuid;
    public string newModelName;

    public Collaboration_RenameSubModel()
    {
        msgType = CollaborationMsgT.RenameSubModel;
    }
}

[Serializable]
public class Collaboration_SelectingBricks : Collaboration_MessageA
{
    public int[] guid;

    public Collaboration_SelectingBricks()
    {
        msgType = CollaborationMsgT.SelectingBricks;
    }
}

[Serializable]
public class Collaboration_TransformUpdatedBricks : Collaboration_MessageA
{
    public int[] uids;

    public Collaboration_Matrix4x4[] newTransforms;

    public Collaboration_TransformUpdatedBricks()
    {
        msgType = CollaborationMsgT.TransformUpdatedBricks;
    }
}

[Serializable]
public class Collaboration_UnLinkSubModel : Collaboration_MessageA
{
    public int partGuid;

    /// <summary>
    /// Nested directly as an object, not through a separate byte array.
    /// </summary>
    public Collaboration_ModelData newModelData;

    public Collaboration_UnLinkSubModel()
    {
        msgType = CollaborationMsgT.UnlinkSubModel;
    }
}

[Serializable]
public class Collaboration_UpdateStepInfo : Collaboration_MessageA
{
    public int[] partGuids;
    public int stepGuid;

    public Collaboration_UpdateStepInfo()
    {
        msgType = CollaborationMsgT.UpdateStepInfo;
    }
}

[Serializable]
public struct Collaboration_Matrix4x4
{
    /// <summary>
    /// Sixteen floats in row-major order, where the index is row*4 + column; for example, m12 sits
    /// at index 1*4 + 2 = 6.
    /// </summary>
    public float[] matrix4x4Data;

    /// <summary>
    /// Throws IndexOutOfRangeException if the array has fewer than 16 entries. A default struct has
    /// a null array and throws NullReferenceException.
    /// </summary>
    public Matrix4x4 getMatrix4x4()
    {
        var returnValue = new Matrix4x4(); 
        returnValue.m00 = matrix4x4Data[0];
        returnValue.m01 = matrix4x4Data[1];
        returnValue.m02 = matrix4x4Data[2];
        returnValue.m03 = matrix4x4Data[3];
        returnValue.m10 = matrix4x4Data[4];
        returnValue.m11 = matrix4x4Data[5];
        returnValue.m12 = matrix4x4Data[6];
        returnValue.m13 = matrix4x4Data[7];
        returnValue.m20 = matrix4x4Data[8];
        returnValue.m21 = matrix4x4Data[9];
        returnValue.m22 = matrix4x4Data[10];
        returnValue.m23 = matrix4x4Data[11];
        returnValue.m30 = matrix4x4Data[12];
        returnValue.m31 = matrix4x4Data[13];
        returnValue.m32 = matrix4x4Data[14];
        returnValue.m33 = matrix4x4Data[15];
        
        return returnValue;
    }

    /// <summary>
    /// Always allocates a new 16-element array, so the struct does not share storage with any other
    /// instance.
    /// </summary>
    public Collaboration_Matrix4x4(Matrix4x4 matrix)
    {
        matrix4x4Data = new float[16];
        matrix4x4Data[0] = matrix.m00;
        matrix4x4Data[1] = matrix.m01;
        matrix4x4Data[2] = matrix.m02;
        matrix4x4Data[3] = matrix.m03;
        matrix4x4Data[4] = matrix.m10;
        matrix4x4Data[5] = matrix.m11;
        matrix4x4Data[6] = matrix.m12;
        matrix4x4Data[7] = matrix.m13;
        matrix4x4Data[8] = matrix.m20;
        matrix4x4Data[9] = matrix.m21;
        matrix4x4Data[10] = matrix.m22;
        matrix4x4Data[11] = matrix.m23;
        matrix4x4Data[12] = matrix.m30;
        matrix4x4Data[13] = matrix.m31;
        matrix4x4Data[14] = matrix.m32;
        matrix4x4Data[15] = matrix.m33;
    }
}

/// <summary>
/// Because this is a struct, calling setModelData on a copy, such as a local variable taken from an
/// array, changes only that copy.
/// </summary>
[Serializable]
public struct Collaboration_PartData
{
    public int uid;
    public int luid;

    public string partName;
    public int colorCode;
    public Collaboration_Matrix4x4 transformMatrix;

    public bool isSubModel;
    public bool IsCustomPart;

    public string customModelContents;
    public string customConnectivityContents;
    public string customColliderContents;

    /// <summary>
    /// Filled and read through setModelData and getModelData below, with the same binder as the
    /// messages.
    /// </summary>
    public byte[] modelDataInBytes;

    public int       parentStepUid;
    
    /// <summary>
    /// Throws ArgumentNullException when no model data was set, and InvalidCastException when the
    /// root object is not Collaboration_ModelData.
    /// </summary>
    public Collaboration_ModelData getModelData()
    {
        var bf = new BinaryFormatter();
        bf.Binder = CollaborationSerializationBinder.Instance;

        using var ms = new MemoryStream(modelDataInBytes);
        return (Collaboration_ModelData)bf.Deserialize(ms);
    }

    public void setModelData(Collaboration_ModelData modelData)
    {
        var bf = new BinaryFormatter();

        using var ms = new MemoryStream();
        bf.Serialize(ms, modelData);

        modelDataInBytes = ms.ToArray();
    }
};
