using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmPipeline.Effects
{
    /// <summary>
    /// An effect written in the project's own plain text format (files *.glfx), parsed. One
    /// statement a line, words separated by blanks; empty lines and lines starting with "//"
    /// outside shader blocks are skipped:
    ///   param TYPE NAME            an effect parameter; TYPE is float, float2, float3, float4,
    ///                              float4x4, texture2D or textureCube
    ///   sampler NAME TEXTURE       a GLSL sampler uniform NAME reading the texture parameter TEXTURE
    ///   attribute NAME USAGE INDEX a vec4 vertex attribute NAME fed by the vertex element
    ///                              USAGE (a VertexElementUsage name) with usage index INDEX
    ///   technique NAME             starts a technique
    ///   pass NAME VERTEX FRAGMENT  a pass of the last technique, drawn with the named shaders
    ///   vertex NAME / fragment NAME  start a GLSL (1.10) shader; its lines up to a line "end"
    ///                              are the shader's own code, with its main().
    /// The shader code uses the parameters, samplers and attributes by their names; the
    /// processor declares them.
    /// </summary>
    public class GlslEffectSource
    {
        /// <summary>
        /// An effect parameter: its name and its type word.
        /// </summary>
        public class Parameter
        {
            public string Name;
            public string Type;

            /// <summary>
            /// True for the texture types, which live in samplers rather than in uniforms.
            /// </summary>
            public bool IsTexture
            {
                get { return Type.StartsWith("texture", StringComparison.Ordinal); }
            }

            /// <summary>
            /// The number of vec4 uniform registers the parameter takes: four for a matrix, else one.
            /// </summary>
            public int Registers
            {
                get { return Type == "float4x4" ? 4 : 1; }
            }
        }

        /// <summary>
        /// A GLSL sampler uniform and the texture parameter bound to it.
        /// </summary>
        public class Sampler
        {
            public string Name;
            public string Texture;
        }

        /// <summary>
        /// A vertex shader input and the vertex element that feeds it.
        /// </summary>
        public class Attribute
        {
            public string Name;
            public VertexElementUsage Usage;
            public int UsageIndex;
        }

        /// <summary>
        /// A shader: its stage, its name and its GLSL code.
        /// </summary>
        public class Shader
        {
            public bool IsVertex;
            public string Name;
            public string Code;
        }

        /// <summary>
        /// A pass: its name and the names of its vertex and fragment shaders.
        /// </summary>
        public class Pass
        {
            public string Name;
            public string VertexShader;
            public string FragmentShader;
        }

        /// <summary>
        /// A technique: its name and its passes.
        /// </summary>
        public class Technique
        {
            public string Name;
            public List<Pass> Passes = new List<Pass>();
        }

        public List<Parameter> Parameters = new List<Parameter>();
        public List<Sampler> Samplers = new List<Sampler>();
        public List<Attribute> Attributes = new List<Attribute>();
        public List<Shader> Shaders = new List<Shader>();
        public List<Technique> Techniques = new List<Technique>();

        static readonly string[] parameterTypes =
        {
            "float", "float2", "float3", "float4", "float4x4", "texture2D", "textureCube"
        };

        /// <summary>
        /// Parses an effect source; a statement it does not know throws, naming the line.
        /// </summary>
        public static GlslEffectSource Parse(string text, ContentIdentity identity)
        {
            GlslEffectSource source = new GlslEffectSource();
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string[] words = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }

                if (words[0] == "param" && words.Length == 3 && parameterTypes.Contains(words[1]))
                {
                    source.Parameters.Add(new Parameter { Type = words[1], Name = words[2] });
                }
                else if (words[0] == "sampler" && words.Length == 3)
                {
                    source.Samplers.Add(new Sampler { Name = words[1], Texture = words[2] });
                }
                else if (words[0] == "attribute" && words.Length == 4)
                {
                    source.Attributes.Add(new Attribute
                    {
                        Name = words[1],
                        Usage = Enum.Parse<VertexElementUsage>(words[2]),
                        UsageIndex = int.Parse(words[3])
                    });
                }
                else if (words[0] == "technique" && words.Length == 2)
                {
                    source.Techniques.Add(new Technique { Name = words[1] });
                }
                else if (words[0] == "pass" && words.Length == 4 && source.Techniques.Count > 0)
                {
                    source.Techniques[source.Techniques.Count - 1].Passes.Add(
                        new Pass { Name = words[1], VertexShader = words[2], FragmentShader = words[3] });
                }
                else if ((words[0] == "vertex" || words[0] == "fragment") && words.Length == 2)
                {
                    int start = i + 1;
                    while (lines[++i].Trim() != "end")
                    {
                    }
                    source.Shaders.Add(new Shader
                    {
                        IsVertex = words[0] == "vertex",
                        Name = words[1],
                        Code = string.Join("\n", lines, start, i - start)
                    });
                }
                else
                {
                    throw new InvalidContentException("Unknown effect statement on line " + (i + 1) + ": " + lines[i], identity);
                }
            }
            return source;
        }
    }
}
