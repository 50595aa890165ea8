// Writes the content that cannot be built on these machines, in the form MonoGame reads it:
// the three effects (MGFX version 10, OpenGL profile, wrapped in XNB files) and the XACT
// settings, sound bank and wave bank. MonoGame's effect compiler runs only on Windows and there
// is no XACT tool here. The build runs this as an inline MSBuild task (Pong.csproj).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class ContentGenerator : Task
{
    [Required]
    public string OutputDirectory { get; set; }

    // Effect parameter classes and types, as MonoGame numbers them.
    const byte Scalar = 0, Vector = 1, Matrix = 2, Object = 3;
    const byte Single = 3, Texture2D = 7;

    const string Precision = "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n";

    // The cues SoundManager asks for; the first two are the music.
    static readonly string[] Cues =
    {
        "IronManTechnoBGM", "ShoopDaWoop", "BallHitBall", "BallHitPaddle", "BallSpawn", "DoubleDamage",
        "ExtensionPowerDOWN", "ExtensionPowerUP", "GameOver", "HealPowerUp", "MenuNavigation", "MenuSelect",
        "PauseGame", "PlanetEXPLOSION", "PowerUp", "Ready", "IntroRecticle", "Whooshing",
    };
    const string WaveBankName = "waveBank";
    const int SampleRate = 8000;

    public override bool Execute()
    {
        Directory.CreateDirectory(Path.Combine(OutputDirectory, "Sound"));
        WriteXnb("introEffect", IntroEffect());
        WriteXnb("Gravity", SpritePixelEffect(0x47524156, "Gravity", new[] { "pulse", "power" },
            "\tfloat glow = ps_uniforms_vec4[1].x * (0.75 + 0.25 * sin(ps_uniforms_vec4[0].x * 6.2831853));\n" +
            "\tgl_FragColor = vec4(c.rgb + glow * c.a * vec3(0.3, 0.5, 1.0), c.a);\n"));
        WriteXnb("PaddleBias", SpritePixelEffect(0x50414444, "PaddleBias", new[] { "playerNum", "pulse" },
            "\tfloat n = ps_uniforms_vec4[0].x;\n" +
            "\tvec3 tint = n < 1.0 ? vec3(0.1, 1.0, 0.77) : n < 2.0 ? vec3(1.0, 0.35, 0.35) : n < 3.0 ? vec3(0.4, 0.6, 1.0) : vec3(1.0, 0.9, 0.3);\n" +
            "\tgl_FragColor = vec4(c.rgb * tint, c.a);\n"));
        File.WriteAllBytes(Path.Combine(OutputDirectory, "Sound", "pong.xgs"), Settings());
        File.WriteAllBytes(Path.Combine(OutputDirectory, "Sound", "soundBank.xsb"), SoundBank());
        File.WriteAllBytes(Path.Combine(OutputDirectory, "Sound", "waveBank.xwb"), WaveBank());
        return true;
    }

    static byte[] Bytes(Action<BinaryWriter> write)
    {
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            write(writer);
        return stream.ToArray();
    }

    #region Effects

    // An XNB file holding one effect for EffectReader: its length, then the MGFX bytes.
    void WriteXnb(string name, byte[] mgfx)
    {
        byte[] body = Bytes(w =>
        {
            // The counts are 7-bit encoded; under 128 that is one byte each.
            w.Write((byte)1); // type readers
            w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
            w.Write(0);       // reader version
            w.Write((byte)0); // shared resources
            w.Write((byte)1); // the effect, read by reader 1
            w.Write(mgfx.Length);
            w.Write(mgfx);
        });
        File.WriteAllBytes(Path.Combine(OutputDirectory, name + ".xnb"), Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5);
            w.Write((byte)0);
            w.Write(10 + body.Length);
            w.Write(body);
        }));
    }

    class Parameter
    {
        public byte Class, Type, Rows, Columns;
        public string Name;
    }

    static Parameter Param(string name, byte parameterClass, byte type, byte rows, byte columns)
    {
        return new Parameter { Name = name, Class = parameterClass, Type = type, Rows = rows, Columns = columns };
    }

    class ShaderCode
    {
        public bool IsVertex;
        public string Glsl;
        public int SamplerParameter = -1;
        public int BufferIndex = -1;
        public string[] Attributes = new string[0];
        public byte[] AttributeUsages = new byte[0];
    }

    // One constant buffer: its uniform name, size in bytes and the parameters at their byte offsets.
    class ConstantBuffer
    {
        public string Name;
        public int Size;
        public int[] Parameters, Offsets;
    }

    static byte[] Mgfx(int effectKey, ConstantBuffer[] buffers, ShaderCode[] shaders, Parameter[] parameters, string technique, int vertexShader, int pixelShader)
    {
        return Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            w.Write(effectKey);

            w.Write(buffers.Length);
            foreach (ConstantBuffer buffer in buffers)
            {
                w.Write(buffer.Name);
                w.Write((short)buffer.Size);
                w.Write(buffer.Parameters.Length);
                for (int i = 0; i < buffer.Parameters.Length; i++)
                {
                    w.Write(buffer.Parameters[i]);
                    w.Write((ushort)buffer.Offsets[i]);
                }
            }

            w.Write(shaders.Length);
            foreach (ShaderCode shader in shaders)
            {
                byte[] code = Encoding.ASCII.GetBytes(shader.Glsl);
                w.Write(shader.IsVertex);
                w.Write(code.Length);
                w.Write(code);
                if (shader.SamplerParameter < 0)
                    w.Write((byte)0);
                else
                {
                    w.Write((byte)1);
                    w.Write((byte)0); // Sampler2D
                    w.Write((byte)0); // texture slot
                    w.Write((byte)0); // sampler slot
                    w.Write(false);   // no sampler state
                    w.Write("ps_s0");
                    w.Write((byte)shader.SamplerParameter);
                }
                if (shader.BufferIndex < 0)
                    w.Write((byte)0);
                else
                {
                    w.Write((byte)1);
                    w.Write((byte)shader.BufferIndex);
                }
                w.Write((byte)shader.Attributes.Length);
                for (int i = 0; i < shader.Attributes.Length; i++)
                {
                    w.Write(shader.Attributes[i]);
                    w.Write(shader.AttributeUsages[i]);
                    w.Write((byte)0);
                    w.Write((short)0);
                }
            }

            w.Write(parameters.Length);
            foreach (Parameter parameter in parameters)
            {
                w.Write(parameter.Class);
                w.Write(parameter.Type);
                w.Write(parameter.Name);
                w.Write("");
                w.Write(0); // annotations
                w.Write(parameter.Rows);
                w.Write(parameter.Columns);
                w.Write(0); // elements
                w.Write(0); // struct members
                if (parameter.Type == Single)
                    for (int i = 0; i < parameter.Rows * parameter.Columns; i++)
                        w.Write(0f);
            }

            w.Write(1);
            w.Write(technique);
            w.Write(0);
            w.Write(1);
            w.Write("");
            w.Write(0);
            w.Write(vertexShader);
            w.Write(pixelShader);
            w.Write(false); // blend state
            w.Write(false); // depth-stencil state
            w.Write(false); // rasterizer state

            w.Write(Encoding.ASCII.GetBytes("MGFX"));
        });
    }

    // The intro's textured quad: World, View and Projection transform it, and the texture is
    // blended toward backgroundColor as alpha falls.
    static byte[] IntroEffect()
    {
        StringBuilder vertex = new StringBuilder(Precision.Replace("mediump float", "highp float"));
        vertex.Append("uniform vec4 vs_uniforms_vec4[12];\nuniform vec4 posFixup;\n");
        vertex.Append("attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nvarying vec4 vTexCoord0;\n");
        vertex.Append("void main()\n{\n\tvec4 p = vs_v0;\n");
        for (int m = 0; m < 3; m++)
            vertex.AppendFormat("\tp = vec4(dot(p, vs_uniforms_vec4[{0}]), dot(p, vs_uniforms_vec4[{1}]), dot(p, vs_uniforms_vec4[{2}]), dot(p, vs_uniforms_vec4[{3}]));\n",
                4 * m, 4 * m + 1, 4 * m + 2, 4 * m + 3);
        vertex.Append("\tgl_Position = p;\n\tvTexCoord0 = vs_v1;\n");
        vertex.Append("\tgl_Position.y = gl_Position.y * posFixup.y;\n");
        vertex.Append("\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n");
        vertex.Append("\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");

        string pixel = Precision +
            "uniform vec4 ps_uniforms_vec4[2];\nuniform sampler2D ps_s0;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n" +
            "\tvec4 c = texture2D(ps_s0, vTexCoord0.xy);\n" +
            "\tgl_FragColor = mix(ps_uniforms_vec4[1], c, clamp(ps_uniforms_vec4[0].x, 0.0, 1.0));\n}\n";

        Parameter[] parameters =
        {
            Param("World", Matrix, Single, 4, 4),
            Param("View", Matrix, Single, 4, 4),
            Param("Projection", Matrix, Single, 4, 4),
            Param("tex", Object, Texture2D, 0, 0),
            Param("alpha", Scalar, Single, 1, 1),
            Param("backgroundColor", Vector, Single, 1, 4),
        };
        ConstantBuffer[] buffers =
        {
            new ConstantBuffer { Name = "vs_uniforms_vec4", Size = 192, Parameters = new[] { 0, 1, 2 }, Offsets = new[] { 0, 64, 128 } },
            new ConstantBuffer { Name = "ps_uniforms_vec4", Size = 32, Parameters = new[] { 4, 5 }, Offsets = new[] { 0, 16 } },
        };
        ShaderCode[] shaders =
        {
            new ShaderCode { IsVertex = true, Glsl = vertex.ToString(), BufferIndex = 0,
                Attributes = new[] { "vs_v0", "vs_v1" }, AttributeUsages = new byte[] { 0, 2 } }, // Position, TextureCoordinate
            new ShaderCode { Glsl = pixel, SamplerParameter = 3, BufferIndex = 1 },
        };
        return Mgfx(0x494E5452, buffers, shaders, parameters, "Intro", 0, 1);
    }

    // A pixel shader for SpriteBatch, which keeps its own vertex shader: the texture times the
    // sprite colour (c), then the given lines; each of the two floats takes one register.
    static byte[] SpritePixelEffect(int effectKey, string technique, string[] floats, string body)
    {
        string pixel = Precision +
            "uniform vec4 ps_uniforms_vec4[2];\nuniform sampler2D ps_s0;\n" +
            "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n\tvec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n" + body + "}\n";
        Parameter[] parameters =
        {
            Param("Texture", Object, Texture2D, 0, 0),
            Param(floats[0], Scalar, Single, 1, 1),
            Param(floats[1], Scalar, Single, 1, 1),
        };
        ConstantBuffer[] buffers = { new ConstantBuffer { Name = "ps_uniforms_vec4", Size = 32, Parameters = new[] { 1, 2 }, Offsets = new[] { 0, 16 } } };
        ShaderCode[] shaders = { new ShaderCode { Glsl = pixel, SamplerParameter = 0, BufferIndex = 0 } };
        return Mgfx(effectKey, buffers, shaders, parameters, technique, -1, 0);
    }

    #endregion

    #region XACT

    // The start that the settings and sound bank files share.
    static void XactHeader(BinaryWriter w, string magic, ushort formatVersion)
    {
        w.Write(Encoding.ASCII.GetBytes(magic));
        w.Write((ushort)0);  // tool version
        w.Write(formatVersion);
        w.Write((ushort)0);  // crc
        w.Write(0L);         // last modified
        w.Write((byte)1);    // platform
    }

    // The wave bank's name, in the 64 bytes both banks give it.
    static void WaveBankNameField(BinaryWriter w)
    {
        byte[] name = new byte[64];
        Encoding.ASCII.GetBytes(WaveBankName).CopyTo(name, 0);
        w.Write(name);
    }

    // Global settings: one category, no variables, no RPC curves, no DSP presets.
    static byte[] Settings()
    {
        const int header = 77, category = 10;
        return Bytes(w =>
        {
            XactHeader(w, "XGSF", 42);
            w.Write((ushort)1);  // categories
            w.Write((ushort)0);  // variables
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)0);  // RPC curves
            w.Write((ushort)0);  // DSP presets
            w.Write((ushort)0);  // DSP parameters
            w.Write(header);     // categories offset
            w.Write(header + category); // variables offset
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(header + category); // category names offset
            w.Write(header + category + 8); // variable names offset
            w.Write(0);
            w.Write(0);
            w.Write(0);

            w.Write((byte)0xff);  // no instance limit
            w.Write((ushort)0);   // fade in
            w.Write((ushort)0);   // fade out
            w.Write((byte)0);     // instance flags
            w.Write((ushort)0);
            w.Write((byte)0xb4);  // 0 dB
            w.Write((byte)0x03);  // public background music
            w.Write(Encoding.ASCII.GetBytes("Default\0"));
        });
    }

    // A simple cue for each name, each playing its own wave of the one wave bank.
    static byte[] SoundBank()
    {
        const int header = 74, waveBankNames = header, cueNames = waveBankNames + 64;
        byte[] names = Encoding.ASCII.GetBytes(string.Join("\0", Cues) + "\0");
        int cues = cueNames + names.Length, sounds = cues + 5 * Cues.Length;
        return Bytes(w =>
        {
            XactHeader(w, "SDBK", 43);
            w.Write((ushort)Cues.Length); // simple cues
            w.Write((ushort)0);  // complex cues
            w.Write((ushort)0);
            w.Write((ushort)Cues.Length);
            w.Write((byte)1);    // wave banks
            w.Write((ushort)Cues.Length); // sounds
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            w.Write(cues);
            w.Write(0);
            w.Write(cueNames);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(waveBankNames);
            w.Write(0);
            w.Write(0);
            w.Write(sounds);

            WaveBankNameField(w);
            w.Write(names);
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);
                w.Write(sounds + 12 * i);
            }
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);      // simple sound
                w.Write((ushort)0);    // category
                w.Write((byte)0xb4);   // 0 dB
                w.Write((short)0);     // pitch
                w.Write((byte)0);      // priority
                w.Write((ushort)0);    // filter
                w.Write((ushort)i);    // track
                w.Write((byte)0);      // wave bank
            }
        });
    }

    // Silent 16-bit mono PCM placeholders: ten seconds for the two music cues, a fifth of a
    // second for each effect.
    static byte[] WaveBank()
    {
        const int header = 52, bankData = 84, entry = 24;
        int[] lengths = new int[Cues.Length];
        int total = 0;
        for (int i = 0; i < Cues.Length; i++)
        {
            lengths[i] = 2 * (i < 2 ? 10 * SampleRate : SampleRate / 5);
            total += lengths[i];
        }
        int metadata = header + bankData, playRegion = metadata + entry * Cues.Length;
        int format = 0 | (1 << 2) | (SampleRate << 5) | (2 << 23) | (1 << 31);
        return Bytes(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46); // version
            w.Write(44); // header version
            w.Write(header); w.Write(bankData);
            w.Write(metadata); w.Write(entry * Cues.Length);
            w.Write(0); w.Write(0);
            w.Write(0); w.Write(0);
            w.Write(playRegion); w.Write(total);

            w.Write(0); // flags
            w.Write(Cues.Length);
            WaveBankNameField(w);
            w.Write(entry);
            w.Write(0); // entry names
            w.Write(4); // alignment

            int offset = 0;
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((lengths[i] / 2) << 4);
                w.Write(format);
                w.Write(offset);
                w.Write(lengths[i]);
                w.Write(0);
                w.Write(0);
                offset += lengths[i];
            }
            w.Write(new byte[total]);
        });
    }

    #endregion
}
