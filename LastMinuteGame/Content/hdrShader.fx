/*
 * Tone-maps the half-float scene onto the full-screen quad: the colour is scaled by exposure,
 * compressed into 0..1 with an exponential curve and gamma-corrected.
 */
#if OPENGL
#define VS_SHADERMODEL vs_3_0
#define PS_SHADERMODEL ps_3_0
#else
#define VS_SHADERMODEL vs_4_0_level_9_1
#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

texture Scene;
float gamma;
float exposure;

sampler SceneSampler = sampler_state
{
    Texture = <Scene>;
    MinFilter = Point;
    MagFilter = Point;
    MipFilter = None;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

// The quad's positions are already in clip space.
VertexShaderOutput MainVS(float4 position : POSITION0, float2 texCoord : TEXCOORD0)
{
    VertexShaderOutput output;
    output.Position = float4(position.xyz, 1);
    output.TexCoord = texCoord;
    return output;
}

float4 MainPS(VertexShaderOutput input) : COLOR0
{
    float3 hdr = tex2D(SceneSampler, input.TexCoord).rgb;
    float3 mapped = 1 - exp(-hdr * exposure);
    return float4(pow(mapped, 1 / gamma), 1);
}

technique ToneMap
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MainVS();
        PixelShader = compile PS_SHADERMODEL MainPS();
    }
};
