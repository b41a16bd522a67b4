/*
 * Lighting effect of the skinned player models: the same parameters and lighting as
 * lightingShader.fx, with every vertex first posed by up to four matrices of the Bones palette.
 * Technique 0 draws the lit model; technique 1 draws the posed mesh as 1 into the selection mask.
 */
#define SKINNED
#include "lightingShader.fx"

// 58 matrices use 232 of the 256 vertex shader constant registers, next to World and
// WorldViewProj.
#define MAX_BONES 58

float4x4 Bones[MAX_BONES];

struct SkinnedVertex
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
    float4 Indices : BLENDINDICES0;
    float4 Weights : BLENDWEIGHT0;
};

float4x4 SkinMatrix(SkinnedVertex input)
{
    return Bones[input.Indices.x] * input.Weights.x +
           Bones[input.Indices.y] * input.Weights.y +
           Bones[input.Indices.z] * input.Weights.z +
           Bones[input.Indices.w] * input.Weights.w;
}

LitVertex SkinnedVS(SkinnedVertex input)
{
    float4x4 skin = SkinMatrix(input);
    return Transform(mul(input.Position, skin), mul(input.Normal, (float3x3)skin), input.TexCoord);
}

float4 MaskVS(SkinnedVertex input) : POSITION0
{
    return mul(mul(input.Position, SkinMatrix(input)), WorldViewProj);
}

float4 MaskPS() : COLOR0
{
    return float4(1, 1, 1, 1);
}

technique SkinnedLit
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL SkinnedVS();
        PixelShader = compile PS_SHADERMODEL LitPS();
    }
};

technique SkinnedMask
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MaskVS();
        PixelShader = compile PS_SHADERMODEL MaskPS();
    }
};
