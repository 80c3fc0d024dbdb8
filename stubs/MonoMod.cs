// Stand-in for MonoMod's detours and IL editing (MonoMod.RuntimeDetour, MonoMod.Cil), handed on to Lib.Harmony:
// a Hook makes every call of a method run a delegate chain, an ILHook edits the method's IL through Mono.Cecil
// instructions. Both are applied by one Harmony transpiler per method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using OpCode = Mono.Cecil.Cil.OpCode;
using System.Runtime.ExceptionServices;
using HarmonyLib;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using CecilOpCode = Mono.Cecil.Cil.OpCode;
using CecilOpCodes = Mono.Cecil.Cil.OpCodes;
using EmitOpCode = System.Reflection.Emit.OpCode;
using EmitOpCodes = System.Reflection.Emit.OpCodes;

namespace MonoMod.RuntimeDetour
{
    /// <summary>From now on every call of the method runs the delegate, whose first parameter calls the
    /// previous hook or the original body; the newest hook is outermost.</summary>
    public class Hook
    {
        /// <summary>
        /// This Hook has no Undo or Dispose, so it stays in place for the rest of the process;
        /// MonoMod's Hook is IDisposable and can be undone.
        /// </summary>
        public Hook(MethodBase method, Delegate hook)
        {
            Detours.AddHook(method, hook);
        }
    }

    /// <summary>The manipulator edits the method's IL, and from now on the edited method runs.</summary>
    public class ILHook
    {
        /// <summary>
        /// As with Hook, this edit cannot be undone here, while MonoMod's ILHook can be undone or
        /// disposed.
        /// </summary>
        public ILHook(MethodBase method, ILContext.Manipulator manipulator)
        {
            Detours.AddManipulator(method, manipulator);
        }
    }

    internal static class Detours
    {
        private static readonly Harmony harmony = new Harmony("stubs.monomod");
        private static readonly List<MethodBase> hookedMethods = new List<MethodBase>();
        private static readonly Dictionary<RuntimeMethodHandle, List<Delegate>> hooks = new Dictionary<RuntimeMethodHandle, List<Delegate>>();
        private static readonly Dictionary<RuntimeMethodHandle, List<ILContext.Manipulator>> manipulators = new Dictionary<RuntimeMethodHandle, List<ILContext.Manipulator>>();
        private static readonly Dictionary<(RuntimeMethodHandle, int), Delegate> origs = new Dictionary<(RuntimeMethodHandle, int), Delegate>();
        internal static readonly List<Delegate> emittedDelegates = new List<Delegate>();
        [ThreadStatic]
        private static MethodBase callingOriginal;

        internal static void AddHook(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method.MethodHandle, out List<Delegate> chain))
            {
                hooks[method.MethodHandle] = chain = new List<Delegate>();
                hookedMethods.Add(method);
                Repatch(method);
            }
            chain.Add(hook);
        }

        internal static void AddManipulator(MethodBase method, ILContext.Manipulator manipulator)
        {
            if (!manipulators.TryGetValue(method.MethodHandle, out List<ILContext.Manipulator> list))
            {
                manipulators[method.MethodHandle] = list = new List<ILContext.Manipulator>();
            }
            list.Add(manipulator);
            Repatch(method);
        }

        private static void Repatch(MethodBase method)
        {
            harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
            harmony.Patch(method, transpiler: new HarmonyMethod(typeof(Detours).GetMethod(nameof(Transpile), BindingFlags.Static | BindingFlags.NonPublic)));
        }

        private static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
        {
            List<CodeInstruction> code = instructions.ToList();
            if (manipulators.TryGetValue(original.MethodHandle, out List<ILContext.Manipulator> list))
            {
                var context = new ILContext(original, generator, code);
                foreach (ILContext.Manipulator manipulator in list)
                {
                    manipulator(context);
                }
                code = context.ToCodeInstructions();
            }
            if (hooks.ContainsKey(original.MethodHandle))
            {
                code.InsertRange(0, Prologue(hookedMethods.IndexOf(original), original, generator, code[0]));
            }
            return code;
        }

        /// <summary>if (Dispatching(id)) return (R)Dispatch(id, new object[] { this, arguments... });</summary>
        private static IEnumerable<CodeInstruction> Prologue(int id, MethodBase method, ILGenerator generator, CodeInstruction body)
        {
            Label bodyLabel = generator.DefineLabel();
            body.labels.Add(bodyLabel);
            var types = new List<Type>();
            if (!method.IsStatic)
            {
                types.Add(method.DeclaringType);
            }
            types.AddRange(method.GetParameters().Select(parameter => parameter.ParameterType));
            yield return new CodeInstruction(EmitOpCodes.Ldc_I4, id);
            yield return new CodeInstruction(EmitOpCodes.Call, typeof(Detours).GetMethod(nameof(Dispatching), BindingFlags.Static | BindingFlags.NonPublic));
            yield return new CodeInstruction(EmitOpCodes.Brfalse, bodyLabel);
            yield return new CodeInstruction(EmitOpCodes.Ldc_I4, id);
            yield return new CodeInstruction(EmitOpCodes.Ldc_I4, types.Count);
            yield return new CodeInstruction(EmitOpCodes.Newarr, typeof(object));
            for (int i = 0; i < types.Count; i++)
            {
                yield return new CodeInstruction(EmitOpCodes.Dup);
                yield return new CodeInstruction(EmitOpCodes.Ldc_I4, i);
                yield return CodeInstruction.LoadArgument(i);
                if (types[i].IsValueType)
                {
                    yield return new CodeInstruction(EmitOpCodes.Box, types[i]);
                }
                yield return new CodeInstruction(EmitOpCodes.Stelem_Ref);
            }
            yield return new CodeInstruction(EmitOpCodes.Call, typeof(Detours).GetMethod(nameof(Dispatch), BindingFlags.Static | BindingFlags.NonPublic));
            Type returnType = (method as MethodInfo)?.ReturnType ?? typeof(void);
            yield return returnType == typeof(void) ? new CodeInstruction(EmitOpCodes.Pop) : new CodeInstruction(EmitOpCodes.Unbox_Any, returnType);
            yield return new CodeInstruction(EmitOpCodes.Ret);
        }

        /// <summary>False once, for the call through which the bottom of a chain runs the original body.</summary>
        private static bool Dispatching(int id)
        {
            if (callingOriginal == hookedMethods[id])
            {
                callingOriginal = null;
                return false;
            }
            return true;
        }

        private static object Dispatch(int id, object[] args)
        {
            MethodBase method = hookedMethods[id];
            return Invoke(method, hooks[method.MethodHandle].Count - 1, args);
        }

        private static object Invoke(MethodBase method, int level, object[] args)
        {
            try
            {
                if (level < 0)
                {
                    callingOriginal = method;
                    return method.IsStatic ? method.Invoke(null, args) : method.Invoke(args[0], args.Skip(1).ToArray());
                }
                Delegate hook = hooks[method.MethodHandle][level];
                return hook.DynamicInvoke(args.Prepend(Orig(method, level, hook)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>The hook's first parameter: a delegate of its own type that runs the next level down.</summary>
        private static Delegate Orig(MethodBase method, int level, Delegate hook)
        {
            if (!origs.TryGetValue((method.MethodHandle, level), out Delegate orig))
            {
                Type origType = hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
                MethodInfo invoke = origType.GetMethod("Invoke");
                ParameterExpression[] parameters = invoke.GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
                Expression call = Expression.Call(typeof(Detours).GetMethod(nameof(Invoke), BindingFlags.Static | BindingFlags.NonPublic),
                    Expression.Constant(method, typeof(MethodBase)), Expression.Constant(level - 1),
                    Expression.NewArrayInit(typeof(object), parameters.Select(parameter => Expression.Convert(parameter, typeof(object)))));
                Expression body = invoke.ReturnType == typeof(void) ? Expression.Block(typeof(void), call) : Expression.Convert(call, invoke.ReturnType);
                origs[(method.MethodHandle, level)] = orig = Expression.Lambda(origType, body, parameters).Compile();
            }
            return orig;
        }

        internal static Delegate EmittedDelegate(int id)
        {
            return emittedDelegates[id];
        }
    }
}

namespace MonoMod.Cil
{
    public enum MoveType
    {
        Before,
        AfterLabel,
        After
    }

    /// <summary>A method's IL as Mono.Cecil instructions whose operands are the reflection objects Harmony reads
    /// (FieldInfo, MethodBase, LocalBuilder, Type); branch operands are the target instructions.</summary>
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        private static readonly Dictionary<short, CecilOpCode> toCecil = typeof(CecilOpCodes).GetFields().Select(field => (CecilOpCode)field.GetValue(null)).ToDictionary(opCode => opCode.Value);
        private static readonly Dictionary<short, EmitOpCode> toEmit = typeof(EmitOpCodes).GetFields().Select(field => (EmitOpCode)field.GetValue(null)).ToDictionary(opCode => opCode.Value);
        private readonly Dictionary<Instruction, List<ExceptionBlock>> blocks = new Dictionary<Instruction, List<ExceptionBlock>>();
        internal readonly ILGenerator generator;

        /// <summary>
        /// Instrs is a plain List whose operands are reflection objects, not the Cecil references
        /// (MethodReference, FieldReference, TypeReference) that MonoMod's ILContext holds, so a
        /// manipulator that tests operands for Cecil reference types finds none here.
        /// </summary>
        public MethodBase Method { get; }
        public List<Instruction> Instrs { get; }

        internal ILContext(MethodBase method, ILGenerator generator, List<CodeInstruction> code)
        {
            Method = method;
            this.generator = generator;
            var targets = new Dictionary<Label, Instruction>();
            Instrs = code.Select(codeInstruction =>
            {
                Instruction instruction = Create(toCecil[codeInstruction.opcode.Value], codeInstruction.operand);
                codeInstruction.labels.ForEach(label => targets[label] = instruction);
                blocks[instruction] = codeInstruction.blocks;
                return instruction;
            }).ToList();
            foreach (Instruction instruction in Instrs)
            {
                instruction.Operand = instruction.Operand switch
                {
                    Label label => targets[label],
                    Label[] labels => labels.Select(label => targets[label]).ToArray(),
                    _ => instruction.Operand
                };
            }
        }

        internal static Instruction Create(CecilOpCode opCode, object operand)
        {
            Instruction instruction = Instruction.Create(CecilOpCodes.Nop);
            instruction.OpCode = opCode;
            instruction.Operand = operand;
            return instruction;
        }

        internal List<CodeInstruction> ToCodeInstructions()
        {
            var labels = new Dictionary<Instruction, Label>();
            Label LabelOf(Instruction target) => labels.TryGetValue(target, out Label label) ? label : labels[target] = generator.DefineLabel();
            Dictionary<int, LocalBuilder> locals = Instrs.Select(instruction => instruction.Operand).OfType<LocalBuilder>().GroupBy(local => local.LocalIndex).ToDictionary(group => group.Key, group => group.First());
            List<CodeInstruction> code = Instrs.Select(instruction =>
            {
                EmitOpCode opCode = toEmit[instruction.OpCode.Value];
                object operand = instruction.Operand;
                if (operand is int index && (opCode == EmitOpCodes.Ldloc || opCode == EmitOpCodes.Stloc))
                {
                    if (!locals.TryGetValue(index, out LocalBuilder local))
                    {
                        return opCode == EmitOpCodes.Ldloc ? CodeInstruction.LoadLocal(index) : CodeInstruction.StoreLocal(index);
                    }
                    operand = local;
                }
                return new CodeInstruction(opCode, operand switch
                {
                    Instruction target => LabelOf(target),
                    Instruction[] targets => targets.Select(LabelOf).ToArray(),
                    _ => operand
                })
                { blocks = blocks.TryGetValue(instruction, out List<ExceptionBlock> list) ? list : new List<ExceptionBlock>() };
            }).ToList();
            for (int i = 0; i < Instrs.Count; i++)
            {
                if (labels.TryGetValue(Instrs[i], out Label label))
                {
                    code[i].labels.Add(label);
                }
            }
            return code;
        }
    }

    /// <summary>
    /// This cursor can only search, move and insert; MonoMod's ILCursor also removes instructions,
    /// marks labels and moves by instruction.
    /// </summary>
    public class ILCursor
    {
        private readonly ILContext context;
        private int index;
        private bool afterLabels;

        public ILCursor(ILContext context)
        {
            this.context = context;
        }

        public int Index
        {
            get => index;
            set
            {
                index = value;
                afterLabels = false;
            }
        }

        public Instruction Next => index < context.Instrs.Count ? context.Instrs[index] : null;

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = index; i + predicates.Length <= context.Instrs.Count; i++)
            {
                if (MatchesAt(i, predicates))
                {
                    Goto(i, moveType, predicates.Length);
                    return true;
                }
            }
            return false;
        }

        public bool TryGotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = Math.Min(index - 1, context.Instrs.Count - predicates.Length); i >= 0; i--)
            {
                if (MatchesAt(i, predicates))
                {
                    Goto(i, moveType, predicates.Length);
                    return true;
                }
            }
            return false;
        }

        private bool MatchesAt(int start, Func<Instruction, bool>[] predicates)
        {
            return predicates.Select((predicate, i) => predicate(context.Instrs[start + i])).All(matched => matched);
        }

        private void Goto(int start, MoveType moveType, int length)
        {
            Index = moveType == MoveType.After ? start + length : start;
            afterLabels = moveType == MoveType.AfterLabel;
        }

        /// <summary>Code emitted next takes over the branches that target the next instruction.</summary>
        public void MoveAfterLabels()
        {
            afterLabels = true;
        }

        private ILCursor Insert(Instruction instruction)
        {
            if (afterLabels && Next != null)
            {
                foreach (Instruction other in context.Instrs)
                {
                    if (other.Operand == Next)
                    {
                        other.Operand = instruction;
                    }
                    else if (other.Operand is Instruction[] targets)
                    {
                        other.Operand = targets.Select(target => target == Next ? instruction : target).ToArray();
                    }
                }
            }
            afterLabels = false;
            context.Instrs.Insert(index++, instruction);
            return this;
        }

        /// <summary>
        /// Only these three operand forms exist; MonoMod also emits with field, method, type,
        /// string and other operands.
        /// </summary>
        public ILCursor Emit(OpCode opCode) => Insert(ILContext.Create(opCode, null));
        public ILCursor Emit(OpCode opCode, int value) => Insert(ILContext.Create(opCode, value));
        public ILCursor Emit(OpCode opCode, Instruction target) => Insert(ILContext.Create(opCode, target));

        /// <summary>Calls the delegate with the values on the stack as its arguments.</summary>
        public ILCursor EmitDelegate<T>(T callback) where T : Delegate
        {
            MethodInfo invoke = typeof(T).GetMethod("Invoke");
            LocalBuilder[] arguments = invoke.GetParameters().Select(parameter => context.generator.DeclareLocal(parameter.ParameterType)).ToArray();
            foreach (LocalBuilder argument in arguments.Reverse())
            {
                Insert(ILContext.Create(CecilOpCodes.Stloc, argument));
            }
            Detours.emittedDelegates.Add(callback);
            Emit(CecilOpCodes.Ldc_I4, Detours.emittedDelegates.Count - 1);
            Insert(ILContext.Create(CecilOpCodes.Call, typeof(Detours).GetMethod(nameof(Detours.EmittedDelegate), BindingFlags.Static | BindingFlags.NonPublic)));
            Insert(ILContext.Create(CecilOpCodes.Castclass, typeof(T)));
            foreach (LocalBuilder argument in arguments)
            {
                Insert(ILContext.Create(CecilOpCodes.Ldloc, argument));
            }
            return Insert(ILContext.Create(CecilOpCodes.Callvirt, invoke));
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdsfld(this Instruction instr, Type type, string name) => instr.OpCode == CecilOpCodes.Ldsfld && IsMember(instr.Operand, type, name);
        public static bool MatchLdfld(this Instruction instr, Type type, string name) => instr.OpCode == CecilOpCodes.Ldfld && IsMember(instr.Operand, type, name);
        public static bool MatchCallvirt(this Instruction instr, Type type, string name) => instr.OpCode == CecilOpCodes.Callvirt && IsMember(instr.Operand, type, name);
        public static bool MatchConvR4(this Instruction instr) => instr.OpCode == CecilOpCodes.Conv_R4;
        public static bool MatchMul(this Instruction instr) => instr.OpCode == CecilOpCodes.Mul;

        /// <summary>
        /// The out value is a reflection MethodBase, where MonoMod yields a Cecil MethodReference.
        /// </summary>
        public static bool MatchCall(this Instruction instr, out MethodBase method) => MatchMethod(instr, CecilOpCodes.Call, out method);
        public static bool MatchCallvirt(this Instruction instr, out MethodBase method) => MatchMethod(instr, CecilOpCodes.Callvirt, out method);

        public static bool MatchLdarg(this Instruction instr, int index)
        {
            return MatchIndexed(instr, CecilOpCodes.Ldarg_0, CecilOpCodes.Ldarg_S, CecilOpCodes.Ldarg, out int value) && value == index;
        }

        public static bool MatchLdloc(this Instruction instr, out int index) => MatchIndexed(instr, CecilOpCodes.Ldloc_0, CecilOpCodes.Ldloc_S, CecilOpCodes.Ldloc, out index);
        public static bool MatchStloc(this Instruction instr, out int index) => MatchIndexed(instr, CecilOpCodes.Stloc_0, CecilOpCodes.Stloc_S, CecilOpCodes.Stloc, out index);

        private static bool IsMember(object operand, Type type, string name)
        {
            return operand is MemberInfo member && member.DeclaringType == type && member.Name == name;
        }

        private static bool MatchMethod(Instruction instr, OpCode opCode, out MethodBase method)
        {
            method = instr.OpCode == opCode ? instr.Operand as MethodBase : null;
            return method != null;
        }

        /// <summary>The short forms 0 to 3 carry their index in the op code, the others in the operand.</summary>
        private static bool MatchIndexed(Instruction instr, OpCode first, OpCode shortForm, OpCode longForm, out int index)
        {
            int offset = instr.OpCode.Value - first.Value;
            index = offset >= 0 && offset < 4 ? offset : -1;
            if (index < 0 && (instr.OpCode == shortForm || instr.OpCode == longForm))
            {
                index = instr.Operand is LocalVariableInfo local ? local.LocalIndex : Convert.ToInt32(instr.Operand);
            }
            return index >= 0;
        }
    }
}
