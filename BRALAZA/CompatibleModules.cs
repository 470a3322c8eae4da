using System.Collections.Generic;

namespace BRALAZA;

/// <summary>
/// Struct containing the results of analyzing the specified
/// <see cref="NALNL3Wrapper"/>'s compatibility with each module.
/// </summary>
public readonly struct CompatibleModules
{
    /// <summary>
    /// The list and dictionary are stored by reference. Because the struct is readonly, the fields
    /// cannot be reassigned, but the collections they point to can still be changed.
    /// </summary>
    private readonly List<NL3Module> modules;
    private readonly Dictionary<NL3Module, ApiException[]> reasons;
    /// <summary>
    /// Constructor for CompatibleModules struct. Returned from <see cref="NALNL3Wrapper.ListCompatibleModules"/> method.
    /// Lists compatible modules and any reasons why the module is incompatible.
    /// </summary>
    public CompatibleModules(List<NL3Module> modules, Dictionary<NL3Module, ApiException[]> reasons)
    {
        this.modules = modules;
        this.reasons = reasons;
    }

    /// <summary>
    /// <see cref="List{NL3Module}"/> containing the modules that the passed
    /// object instances are compatible with, ordered by the number of compatibility
    /// violations they had and giving preference to the module type submitted to
    /// <see cref="NALNL3Wrapper.ListCompatibleModules"/>.
    /// </summary>
    public List<NL3Module> Modules => modules;
    /// <summary>
    /// <see cref="Dictionary{TKey, TValue}"/>
    /// containing the reasons that the compatibility analysis returned for each module
    /// that is not a perfect match (i.e. any modules with one or more violations).
    /// </summary>
    public Dictionary<NL3Module, ApiException[]> Reasons => reasons;

    /// <summary>
    /// Similar to C#'s ToString method (which returns the calling object's class name)
    /// This is overwritten to return extended class information. In this case, this method
    /// returns the CompatibleModules object's values in big-endian.
    /// </summary>
    /// <returns>A string containing the CompatibleModules object's values and parameter
    /// names in big-endian format.</returns>
    public override string ToString()
    {
        // List and Dictionary print their type names here, not their contents.
        return $"{nameof(CompatibleModules)}\n--------------\n Modules:\t{Modules}\n Reasons:\t{Reasons}\n";
    }
}
