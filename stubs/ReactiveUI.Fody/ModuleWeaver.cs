// Stand-in for the ReactiveUI.Fody weaver: rewrites [Reactive] auto-property setters to
//   this.RaiseAndSetIfChanged(ref <Prop>k__BackingField, value, "Prop");
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public sealed class ModuleWeaver : BaseModuleWeaver
{
    const string ReactiveAttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "netstandard";
        yield return "mscorlib";
        yield return "System.Runtime";
        yield return "ReactiveUI";
    }

    // Helpers assembly reference is kept (attribute stays on the property); nothing to clean up.
    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        var reactiveObject = FindTypeDefinition("ReactiveUI.ReactiveObject");
        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        var raiseAndSet = extensions.Methods.Single(m =>
            m.Name == "RaiseAndSetIfChanged" &&
            m.HasGenericParameters && m.GenericParameters.Count == 2 &&
            m.Parameters.Count == 4 &&
            m.Parameters[1].ParameterType.IsByReference);
        // Import the open generic method once; each call site gets its own GenericInstanceMethod.
        var raiseAndSetRef = ModuleDefinition.ImportReference(raiseAndSet);

        foreach (var type in ModuleDefinition.GetTypes().Where(t => t.IsClass && DerivesFrom(t, reactiveObject)))
        {
            foreach (var property in type.Properties)
            {
                if (!property.CustomAttributes.Any(a => a.AttributeType.FullName == ReactiveAttributeName))
                    continue;

                if (property.GetMethod == null || property.SetMethod == null)
                    throw new WeavingException($"[Reactive] property {type.FullName}.{property.Name} needs a getter and a setter.");
                if (property.SetMethod.IsStatic)
                    throw new WeavingException($"[Reactive] property {type.FullName}.{property.Name} must not be static.");

                var backingField = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (backingField == null)
                    throw new WeavingException($"[Reactive] property {type.FullName}.{property.Name} must be an auto-property.");

                // For generic declaring types, refer to Foo<T> (not the open definition) in IL.
                TypeReference selfType = type;
                FieldReference fieldRef = backingField;
                if (type.HasGenericParameters)
                {
                    var git = new GenericInstanceType(type);
                    foreach (var gp in type.GenericParameters) git.GenericArguments.Add(gp);
                    selfType = git;
                    fieldRef = new FieldReference(backingField.Name, backingField.FieldType, git);
                }

                var call = new GenericInstanceMethod(raiseAndSetRef);
                call.GenericArguments.Add(selfType);
                call.GenericArguments.Add(property.PropertyType);

                var body = property.SetMethod.Body;
                body.Instructions.Clear();
                body.Variables.Clear();
                body.ExceptionHandlers.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);                 // this (TObj)
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, fieldRef);        // ref backingField
                il.Emit(OpCodes.Ldarg_1);                 // value
                il.Emit(OpCodes.Ldstr, property.Name);    // propertyName
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);                     // discard returned TRet
                il.Emit(OpCodes.Ret);
                body.OptimizeMacros();

                WriteInfo($"ReactiveUI.Fody(local): wove {type.FullName}.{property.Name}");
            }
        }
    }

    static bool DerivesFrom(TypeDefinition type, TypeDefinition baseType)
    {
        var current = type.BaseType;
        while (current != null)
        {
            if (current.FullName == baseType.FullName) return true;
            var resolved = current.Resolve();
            if (resolved == null) return false;
            current = resolved.BaseType;
        }
        return false;
    }
}
