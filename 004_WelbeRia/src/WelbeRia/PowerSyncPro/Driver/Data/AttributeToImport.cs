/*
 * Immutable record naming one attribute and its identifier to import for an object type.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data;

public record AttributeToImport( ObjectType ObjectType, string Name, string Identifier );
