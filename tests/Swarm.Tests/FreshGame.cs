using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Swarm.Tests
{
    /// <summary>
    /// Starts a GameDriver on SwarmGame's static state as a new process has it. On .NET 10
    /// TypeInitializer.Invoke does not run a type initializer that has run already, so this runs
    /// a copy of SwarmGame's initializer code instead (its tokens mapped into a DynamicMethod).
    /// </summary>
    internal static class FreshGame
    {
        private static readonly OpCode[] oneByte = new OpCode[256];
        private static readonly OpCode[] twoByte = new OpCode[256];

        static FreshGame()
        {
            foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                OpCode op = (OpCode)field.GetValue(null);
                (op.Size == 1 ? oneByte : twoByte)[op.Value & 0xff] = op;
            }
        }

        public static GameDriver Start(bool paid)
        {
            RunTypeInitializer(typeof(SwarmGame));
            return new GameDriver(paid);
        }

        private static void RunTypeInitializer(Type type)
        {
            MethodBody body = type.TypeInitializer.GetMethodBody();
            byte[] il = body.GetILAsByteArray();
            Module module = type.Module;
            DynamicMethod method = new DynamicMethod(type.Name + "Initializer", typeof(void), Type.EmptyTypes, type, true);
            DynamicILInfo info = method.GetDynamicILInfo();
            for (int i = 0; i < il.Length;)
            {
                OpCode op = il[i] == 0xfe ? twoByte[il[i + 1]] : oneByte[il[i]];
                i += op.Size;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone:
                        break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineI:
                    case OperandType.ShortInlineVar:
                        i += 1;
                        break;
                    case OperandType.InlineVar:
                        i += 2;
                        break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR:
                        i += 8;
                        break;
                    case OperandType.InlineSwitch:
                        i += 4 + 4 * BitConverter.ToInt32(il, i);
                        break;
                    case OperandType.InlineBrTarget:
                    case OperandType.InlineI:
                    case OperandType.ShortInlineR:
                        i += 4;
                        break;
                    default:
                        BitConverter.GetBytes(MapToken(info, module, op.OperandType, BitConverter.ToInt32(il, i))).CopyTo(il, i);
                        i += 4;
                        break;
                }
            }
            SignatureHelper locals = SignatureHelper.GetLocalVarSigHelper();
            foreach (LocalVariableInfo local in body.LocalVariables)
            {
                locals.AddArgument(local.LocalType, local.IsPinned);
            }
            info.SetLocalSignature(locals.GetSignature());
            info.SetCode(il, body.MaxStackSize);
            method.Invoke(null, null);
        }

        private static int MapToken(DynamicILInfo info, Module module, OperandType operand, int token)
        {
            if (operand == OperandType.InlineString)
            {
                return info.GetTokenFor(module.ResolveString(token));
            }
            MemberInfo member = module.ResolveMember(token);
            switch (member)
            {
                case FieldInfo field:
                    return info.GetTokenFor(field.FieldHandle, field.DeclaringType.TypeHandle);
                case Type type:
                    return info.GetTokenFor(type.TypeHandle);
                default:
                    MethodBase called = (MethodBase)member;
                    return info.GetTokenFor(called.MethodHandle, called.DeclaringType.TypeHandle);
            }
        }
    }
}
