// Part of the stand-in for Unity: the RPC build step that Unity's netcode does with its IL post-processor.
// At the head of every [ServerRpc] / [ClientRpc] method it puts
//     if (this.__TrySendRpc("MethodName", new object[] { arg1, arg2, ... })) return;
// so the stand-in's NetworkBehaviour decides whether to send the call instead of running it here.
// Usage: RpcWeaver <path to game assembly> <path to UnityStandIn.dll>
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

static class Program
{
    const string Mark = "RpcWeaved";

    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: RpcWeaver <path to game assembly> <path to UnityStandIn.dll>");
            return 2;
        }
        string gamePath = Path.GetFullPath(args[0]), standInPath = Path.GetFullPath(args[1]);
        string name = Path.GetFileName(gamePath), pdbPath = Path.ChangeExtension(gamePath, ".pdb");
        try
        {
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(standInPath));
            resolver.AddSearchDirectory(Path.GetDirectoryName(gamePath));

            bool symbols = File.Exists(pdbPath);
            ModuleDefinition module;
            try { module = Read(gamePath, resolver, symbols ? pdbPath : null); }
            catch (Exception e) when (symbols)
            {
                Console.WriteLine($"RpcWeaver: warning: dropping symbols of {name}: {e.Message}");
                symbols = false;
                module = Read(gamePath, resolver, null);
            }

            using (module)
            {
                if (module.GetType(Mark) != null)
                {
                    Console.WriteLine($"RpcWeaver: {name} already woven");
                    return 0;
                }

                MethodReference trySend;
                using (var standIn = ModuleDefinition.ReadModule(standInPath, new ReaderParameters { InMemory = true, AssemblyResolver = resolver }))
                {
                    var send = standIn.GetType("Unity.Netcode.NetworkBehaviour")?.Methods.FirstOrDefault(m => m.Name == "__TrySendRpc")
                        ?? throw new Exception("Unity.Netcode.NetworkBehaviour.__TrySendRpc not found in " + standInPath);
                    trySend = module.ImportReference(send);
                }

                int count = 0;
                foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(IsRpc).ToList())
                {
                    // This stub checks only that the method is an instance method with a body that
                    // returns void. Unity's netcode post-processor also refuses an RPC whose name
                    // does not end in ServerRpc or ClientRpc.
                    if (method.IsStatic || !method.HasBody || method.ReturnType.MetadataType != MetadataType.Void)
                        throw new Exception($"RPC method {method.FullName} must be an instance method returning void");
                    Weave(method, trySend);
                    count++;
                }

                module.Types.Add(new TypeDefinition("", Mark, TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object));
                try { module.Write(gamePath, new WriterParameters { WriteSymbols = symbols }); }
                catch (Exception e) when (symbols)
                {
                    Console.WriteLine($"RpcWeaver: warning: dropping symbols of {name}: {e.Message}");
                    module.Write(gamePath);
                    File.Delete(pdbPath);
                }
                Console.WriteLine($"RpcWeaver: wove {count} RPC methods in {name}");
                return 0;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"RpcWeaver: error: {name}: {e.Message}");
            return 1;
        }
    }

    // Reads the assembly, and its portable PDB if given, into memory so both files can be written over.
    static ModuleDefinition Read(string path, IAssemblyResolver resolver, string pdbPath)
    {
        var parameters = new ReaderParameters { InMemory = true, AssemblyResolver = resolver };
        if (pdbPath != null)
        {
            parameters.ReadSymbols = true;
            parameters.SymbolReaderProvider = new PortablePdbReaderProvider();
            parameters.SymbolStream = new MemoryStream(File.ReadAllBytes(pdbPath));
        }
        return ModuleDefinition.ReadModule(path, parameters);
    }

    static bool IsRpc(MethodDefinition method) => method.CustomAttributes.Any(a =>
        a.AttributeType.FullName is "Unity.Netcode.ServerRpcAttribute" or "Unity.Netcode.ClientRpcAttribute");

    // Inserts before the original first instruction, which stays the target of every existing branch.
    static void Weave(MethodDefinition method, MethodReference trySend)
    {
        var il = method.Body.GetILProcessor();
        var first = method.Body.Instructions[0];
        void Emit(Instruction i) => il.InsertBefore(first, i);

        Emit(il.Create(OpCodes.Ldarg_0));
        // Unity's netcode post-processor identifies RPCs by a hash and writes each argument with
        // generated serialization code, rather than passing a method name and boxed arguments.
        Emit(il.Create(OpCodes.Ldstr, method.Name));
        Emit(il.Create(OpCodes.Ldc_I4, method.Parameters.Count));
        Emit(il.Create(OpCodes.Newarr, method.Module.TypeSystem.Object));
        foreach (var p in method.Parameters)
        {
            var type = p.ParameterType;
            Emit(il.Create(OpCodes.Dup));
            Emit(il.Create(OpCodes.Ldc_I4, p.Index));
            Emit(il.Create(OpCodes.Ldarg, p));
            if (type is ByReferenceType byRef)
                Emit(il.Create(OpCodes.Ldobj, type = byRef.ElementType));
            if (type.IsValueType || type.IsGenericParameter)
                Emit(il.Create(OpCodes.Box, type));
            Emit(il.Create(OpCodes.Stelem_Ref));
        }
        Emit(il.Create(OpCodes.Callvirt, trySend));
        Emit(il.Create(OpCodes.Brfalse, first));
        Emit(il.Create(OpCodes.Ret));
    }
}
