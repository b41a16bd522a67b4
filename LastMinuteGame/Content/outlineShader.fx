/*
 * Selection outline. Technique 0 draws a selected entity's geometry as 1 into the single-channel
 * mask. Technique 1 works on the full-screen quad: pass 0 blurs the mask (FillTexture) into the
 * half-size target with the offset/weight taps, pass 1 draws the tone-mapped scene
 * (SceneTexture) and adds OutlineColor where the blurred mask (GrabTexture) lies outside the mask.
 */
#if OPENGL
#define VS_SHADERMODEL vs_3_0
#define PS_SHADERMODEL ps_3_0
#else
#define VS_SHADERMODEL vs_4_0_level_9_1
#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 WorldViewProj;
float2 TexelSize;
float3 OutlineColor;
texture FillTexture;
texture GrabTexture;
texture SceneTexture;
float offset[3];
float weight[3];
int MaxWeights;

sampler FillSampler = sampler_state
{
    Texture = <FillTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = None;
    AddressU = Clamp;
    AddressV = Clamp;
};

sampler GrabSampler = sampler_state
{
    Texture = <GrabTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = None;
    AddressU = Clamp;
    AddressV = Clamp;
};

sampler SceneSampler = sampler_state
{
    Texture = <SceneTexture>;
    MinFilter = Point;
    MagFilter = Point;
    MipFilter = None;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct QuadOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

float4 MaskVS(float4 position : POSITION0) : POSITION0
{
    return mul(float4(position.xyz, 1), WorldViewProj);
}

float4 MaskPS() : COLOR0
{
    return float4(1, 1, 1, 1);
}

// The quad's positions are already in clip space.
QuadOutput QuadVS(float4 position : POSITION0, float2 texCoord : TEXCOORD0)
{
    QuadOutput output;
    output.Position = float4(position.xyz, 1);
    output.TexCoord = texCoord;
    return output;
}

// Two-dimensional Gaussian made of the first MaxWeights taps in each direction; tap 0 is the
// centre and the others are mirrored.
float4 BlurPS(QuadOutput input) : COLOR0
{
    float sum = 0;
    [unroll]
    for (int x = -2; x <= 2; x++)
    {
        [unroll]
        for (int y = -2; y <= 2; y++)
        {
            if (abs(x) < MaxWeights && abs(y) < MaxWeights)
            {
                float2 shift = float2(sign(x) * offset[abs(x)], sign(y) * offset[abs(y)]) * TexelSize;
                sum += tex2D(FillSampler, input.TexCoord + shift).r * weight[abs(x)] * weight[abs(y)];
            }
        }
    }
    return float4(sum, sum, sum, 1);
}

float4 CompositePS(QuadOutput input) : COLOR0
{
    float3 scene = tex2D(SceneSampler, input.TexCoord).rgb;
    float mask = tex2D(FillSampler, input.TexCoord).r;
    float glow = saturate(tex2D(GrabSampler, input.TexCoord).r * 2) * (1 - saturate(mask));
    return float4(lerp(scene, OutlineColor, glow), 1);
}

technique Mask
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MaskVS();
        PixelShader = compile PS_SHADERMODEL MaskPS();
    }
};

technique Outline
{
    pass Blur
    {
        VertexShader = compile VS_SHADERMODEL QuadVS();
        PixelShader = compile PS_SHADERMODEL BlurPS();
    }
    pass Composite
    {
        VertexShader = compile VS_SHADERMODEL QuadVS();
        PixelShader = compile PS_SHADERMODEL CompositePS();
    }
};
