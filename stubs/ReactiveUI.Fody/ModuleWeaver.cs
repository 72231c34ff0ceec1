// Stand-in for the unserved ReactiveUI.Fody package (the weaver).
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody
{
    // Rewrites the setter of each [Reactive] auto-property to
    // this.RaiseAndSetIfChanged(ref <Prop>k__BackingField, value, "Prop").
    public class ModuleWeaver : BaseModuleWeaver
    {
        const string AttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";

        public override IEnumerable<string> GetAssembliesForScanning()
        {
            yield return "ReactiveUI";
            yield return "netstandard";
            yield return "mscorlib";
        }

        public override bool ShouldCleanReference => false;

        /// <summary>
        /// This stub rewrites only [Reactive] properties, whereas the ReactiveUI.Fody weaver also
        /// weaves [ObservableAsProperty] and [ReactiveDependency] properties.
        /// </summary>
        public override void Execute()
        {
            var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
            var raise = ModuleDefinition.ImportReference(extensions.Methods.Single(m =>
                m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4 && m.GenericParameters.Count == 2));

            foreach (var type in ModuleDefinition.GetTypes())
            foreach (var property in type.Properties)
            {
                var attribute = property.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == AttributeName);
                if (attribute == null)
                    continue;
                var field = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (field == null || property.SetMethod == null || property.SetMethod.IsStatic || type.HasGenericParameters)
                    throw new WeavingException($"[Reactive] {type.FullName}.{property.Name} must be a non-static auto-property with a setter in a non-generic type.");

                var call = new GenericInstanceMethod(raise);
                call.GenericArguments.Add(type);
                call.GenericArguments.Add(property.PropertyType);

                var setter = property.SetMethod;
                setter.Body.Instructions.Clear();
                setter.Body.ExceptionHandlers.Clear();
                setter.Body.Variables.Clear();
                setter.DebugInformation.SequencePoints.Clear();
                var il = setter.Body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, field);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);

                property.CustomAttributes.Remove(attribute);
                WriteDebug($"[Reactive] woven: {type.FullName}.{property.Name}");
            }
        }
    }
}
