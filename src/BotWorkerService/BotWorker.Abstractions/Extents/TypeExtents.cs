/*
 * Builds a readable generic type name recursively, e.g. List<int> gives
 * System.Collections.Generic.List<System.Int32>, with the arity backtick suffix cut off.
 */
namespace BotWorker.Abstractions.Extents;

public static class TypeExtents
{
    public static string GetFullGenericName(this Type type)
    {
        if (!type.IsConstructedGenericType)
            return type.FullName ?? type.Name;

        var name = type.GetGenericTypeDefinition().FullName!;
        var arguments = type.GetGenericArguments().Select(GetFullGenericName);
        return $"{name[..name.IndexOf('`')]}<{string.Join(", ", arguments)}>";
    }
}
