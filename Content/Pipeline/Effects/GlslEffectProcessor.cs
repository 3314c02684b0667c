using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmPipeline.Effects
{
    /// <summary>
    /// Turns a *.glfx effect (see GlslEffectSource) into MonoGame's compiled effect format for
    /// OpenGL (MGFX version 11, profile 0), so the ordinary Effect .xnb is written and the
    /// runtime EffectReader loads it. Each shader gets its own vec4 uniform array
    /// (vs_uniforms_vec4 / ps_uniforms_vec4) holding the parameters its code names, one
    /// register a scalar or vector and four a matrix; a #define per parameter reads it back, so
    /// the code uses parameters by name. Vertex shaders end with MonoGame's position fix-up
    /// (posFixup, and depth from 0..w to -w..w). Passes carry no render states: the device's
    /// states apply.
    /// </summary>
    [ContentProcessor(DisplayName = "GLSL Effect - Swarm")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        const int mgfxVersion = 11;
        const int openGLProfile = 0;
        const byte sampler2D = 0;
        const byte samplerCube = 1;

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            GlslEffectSource source = GlslEffectSource.Parse(input.EffectCode, input.Identity);

            MemoryStream bodyStream = new MemoryStream();
            BinaryWriter body = new BinaryWriter(bodyStream);
            List<GlslEffectSource.Parameter>[] uniforms = source.Shaders
                .Select(shader => source.Parameters.Where(p => !p.IsTexture && Uses(shader, p.Name)).ToList())
                .ToArray();

            // Constant buffers, one for each shader that reads any parameter: uniform name,
            // size, then the index and byte offset of each parameter in it.
            body.Write(uniforms.Count(list => list.Count > 0));
            for (int s = 0; s < source.Shaders.Count; s++)
            {
                if (uniforms[s].Count == 0)
                {
                    continue;
                }
                body.Write(UniformArray(source.Shaders[s]));
                body.Write((ushort)(uniforms[s].Sum(p => p.Registers) * 16));
                body.Write(uniforms[s].Count);
                int offset = 0;
                foreach (GlslEffectSource.Parameter parameter in uniforms[s])
                {
                    body.Write(source.Parameters.IndexOf(parameter));
                    body.Write((ushort)offset);
                    offset += parameter.Registers * 16;
                }
            }

            // Shaders: stage, source file, name, GLSL, then the samplers, constant buffers and
            // vertex attributes it uses (OpenGL finds the attribute locations at link time).
            body.Write(source.Shaders.Count);
            int buffer = 0;
            for (int s = 0; s < source.Shaders.Count; s++)
            {
                GlslEffectSource.Shader shader = source.Shaders[s];
                List<GlslEffectSource.Sampler> samplers = source.Samplers.Where(x => Uses(shader, x.Name)).ToList();
                List<GlslEffectSource.Attribute> attributes = shader.IsVertex
                    ? source.Attributes.Where(a => Uses(shader, a.Name)).ToList()
                    : new List<GlslEffectSource.Attribute>();
                byte[] code = Encoding.ASCII.GetBytes(Glsl(source, shader, uniforms[s], samplers, attributes));

                body.Write(shader.IsVertex);
                body.Write(input.Identity.SourceFilename);
                body.Write(shader.Name);
                body.Write(code.Length);
                body.Write(code);

                body.Write((byte)samplers.Count);
                foreach (GlslEffectSource.Sampler sampler in samplers)
                {
                    GlslEffectSource.Parameter texture = source.Parameters.First(p => p.Name == sampler.Texture);
                    int slot = source.Samplers.IndexOf(sampler);
                    body.Write(texture.Type == "textureCube" ? samplerCube : sampler2D);
                    body.Write((byte)slot);
                    body.Write((byte)slot);
                    body.Write(false);
                    body.Write(sampler.Name);
                    body.Write((byte)source.Parameters.IndexOf(texture));
                }

                if (uniforms[s].Count > 0)
                {
                    body.Write((byte)1);
                    body.Write((byte)buffer++);
                }
                else
                {
                    body.Write((byte)0);
                }

                body.Write((byte)attributes.Count);
                foreach (GlslEffectSource.Attribute attribute in attributes)
                {
                    body.Write(attribute.Name);
                    body.Write((byte)attribute.Usage);
                    body.Write((byte)attribute.UsageIndex);
                    body.Write((short)0);
                }
            }

            body.Write(source.Parameters.Count);
            foreach (GlslEffectSource.Parameter parameter in source.Parameters)
            {
                WriteParameter(body, parameter);
            }

            // Techniques: name, no annotations, passes (name, no annotations, shader indices,
            // no blend, depth-stencil or rasterizer state).
            body.Write(source.Techniques.Count);
            foreach (GlslEffectSource.Technique technique in source.Techniques)
            {
                body.Write(technique.Name);
                body.Write(0);
                body.Write(technique.Passes.Count);
                foreach (GlslEffectSource.Pass pass in technique.Passes)
                {
                    body.Write(pass.Name);
                    body.Write(0);
                    body.Write(source.Shaders.FindIndex(x => x.IsVertex && x.Name == pass.VertexShader));
                    body.Write(source.Shaders.FindIndex(x => !x.IsVertex && x.Name == pass.FragmentShader));
                    body.Write(false);
                    body.Write(false);
                    body.Write(false);
                }
            }
            body.Flush();

            // Header (signature, version, profile, key), body, and the signature again as tail.
            MemoryStream effectStream = new MemoryStream();
            BinaryWriter effect = new BinaryWriter(effectStream);
            effect.Write("MGFX".ToCharArray());
            effect.Write((byte)mgfxVersion);
            effect.Write((byte)openGLProfile);
            effect.Write(EffectKey(bodyStream.ToArray()));
            effect.Write(bodyStream.ToArray());
            effect.Write("MGFX".ToCharArray());
            effect.Flush();
            return new CompiledEffectContent(effectStream.ToArray());
        }

        /// <summary>
        /// True when the shader's code names the identifier.
        /// </summary>
        static bool Uses(GlslEffectSource.Shader shader, string name)
        {
            return Regex.IsMatch(shader.Code, @"\b" + Regex.Escape(name) + @"\b");
        }

        static string UniformArray(GlslEffectSource.Shader shader)
        {
            return shader.IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
        }

        /// <summary>
        /// The complete GLSL of a shader: declarations of what it uses, then its own code.
        /// </summary>
        static string Glsl(GlslEffectSource source, GlslEffectSource.Shader shader,
            List<GlslEffectSource.Parameter> uniforms, List<GlslEffectSource.Sampler> samplers,
            List<GlslEffectSource.Attribute> attributes)
        {
            string array = UniformArray(shader);
            StringBuilder glsl = new StringBuilder();
            glsl.Append("#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n");
            if (uniforms.Count > 0)
            {
                glsl.Append("uniform vec4 " + array + "[" + uniforms.Sum(p => p.Registers) + "];\n");
            }

            int register = 0;
            foreach (GlslEffectSource.Parameter parameter in uniforms)
            {
                string first = array + "[" + register + "]";
                switch (parameter.Type)
                {
                    case "float4x4":
                        // The rows hold the matrix's columns (EffectParameter stores it
                        // transposed), so these are the columns of mat4 and "v * M" is XNA's
                        // Vector4.Transform(v, M).
                        glsl.Append("#define " + parameter.Name + " mat4(" + string.Join(", ",
                            Enumerable.Range(register, 4).Select(r => array + "[" + r + "]")) + ")\n");
                        break;
                    case "float":
                        glsl.Append("#define " + parameter.Name + " " + first + ".x\n");
                        break;
                    case "float2":
                        glsl.Append("#define " + parameter.Name + " " + first + ".xy\n");
                        break;
                    case "float3":
                        glsl.Append("#define " + parameter.Name + " " + first + ".xyz\n");
                        break;
                    default:
                        glsl.Append("#define " + parameter.Name + " " + first + "\n");
                        break;
                }
                register += parameter.Registers;
            }

            foreach (GlslEffectSource.Sampler sampler in samplers)
            {
                bool cube = source.Parameters.First(p => p.Name == sampler.Texture).Type == "textureCube";
                glsl.Append("uniform " + (cube ? "samplerCube " : "sampler2D ") + sampler.Name + ";\n");
            }

            if (!shader.IsVertex)
            {
                return glsl.Append(shader.Code).Append('\n').ToString();
            }

            glsl.Append("uniform vec4 posFixup;\n");
            foreach (GlslEffectSource.Attribute attribute in attributes)
            {
                glsl.Append("attribute vec4 " + attribute.Name + ";\n");
            }
            glsl.Append("#define main effect_main\n").Append(shader.Code).Append("\n#undef main\n");
            glsl.Append("void main()\n{\n    effect_main();\n");
            glsl.Append("    gl_Position.y = gl_Position.y * posFixup.y;\n");
            glsl.Append("    gl_Position.xy += posFixup.zw * gl_Position.ww;\n");
            glsl.Append("    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
            return glsl.ToString();
        }

        /// <summary>
        /// Writes a parameter record: class, type, name, empty semantic, no annotations, rows,
        /// columns, no elements or members, then zeroed values for the numeric types.
        /// </summary>
        static void WriteParameter(BinaryWriter writer, GlslEffectSource.Parameter parameter)
        {
            EffectParameterClass parameterClass = EffectParameterClass.Vector;
            EffectParameterType type = EffectParameterType.Single;
            int rows = 1;
            int columns = 1;
            switch (parameter.Type)
            {
                case "float":
                    parameterClass = EffectParameterClass.Scalar;
                    break;
                case "float4x4":
                    parameterClass = EffectParameterClass.Matrix;
                    rows = 4;
                    columns = 4;
                    break;
                case "texture2D":
                    parameterClass = EffectParameterClass.Object;
                    type = EffectParameterType.Texture2D;
                    rows = 0;
                    columns = 0;
                    break;
                case "textureCube":
                    parameterClass = EffectParameterClass.Object;
                    type = EffectParameterType.TextureCube;
                    rows = 0;
                    columns = 0;
                    break;
                default:
                    columns = parameter.Type[parameter.Type.Length - 1] - '0';
                    break;
            }

            writer.Write((byte)parameterClass);
            writer.Write((byte)type);
            writer.Write(parameter.Name);
            writer.Write("");
            writer.Write(0);
            writer.Write((byte)rows);
            writer.Write((byte)columns);
            writer.Write(0);
            writer.Write(0);
            if (type == EffectParameterType.Single)
            {
                writer.Write(new byte[rows * columns * 4]);
            }
        }

        /// <summary>
        /// The effect's cache key: MonoGame caches effects by it, so each distinct body gets its
        /// own (a Fowler-Noll-Vo hash of the body, then mixed).
        /// </summary>
        static int EffectKey(byte[] data)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (byte b in data)
                {
                    hash = (hash ^ b) * 16777619;
                }
                hash += hash << 13;
                hash ^= hash >> 7;
                hash += hash << 3;
                hash ^= hash >> 17;
                hash += hash << 5;
                return hash;
            }
        }
    }
}
