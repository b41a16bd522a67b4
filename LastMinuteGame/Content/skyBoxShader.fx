/*
 * Draws the sky cube around the viewer: View holds only the camera's rotation, each vertex is
 * pushed to the far plane and its object-space position is the lookup direction into the cube map.
 */
#if OPENGL
#define VS_SHADERMODEL vs_3_0
#define PS_SHADERMODEL ps_3_0
#else
#define VS_SHADERMODEL vs_4_0_level_9_1
#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 View;
float4x4 Projection;
texture SkyBoxTexture;

samplerCUBE SkyBoxSampler = sampler_state
{
    Texture = <SkyBoxTexture>;
    MinFilter = Linear;
    MagFilter = Linear;
    MipFilter = Linear;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float3 Direction : TEXCOORD0;
};

VertexShaderOutput MainVS(float4 position : POSITION0)
{
    VertexShaderOutput output;
    float4 clip = mul(mul(float4(position.xyz, 1), View), Projection);
    output.Position = clip.xyww;
    output.Direction = position.xyz;
    return output;
}

float4 MainPS(VertexShaderOutput input) : COLOR0
{
    return float4(texCUBE(SkyBoxSampler, normalize(input.Direction)).rgb, 1);
}

technique Skybox
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MainVS();
        PixelShader = compile PS_SHADERMODEL MainPS();
    }
};
