// Effect "alpha" (Polygon.DrawTex, Polygon.AddBurn, Reflection.Shiny): the sprite's colour times
// the mask's alpha; when refl is set, also times one minus the burn's alpha.
// Content/Content.targets (task WriteMgfxEffect) turns this file into alpha.xnb. Parameters, in order:
//@ texture Texture ps_s0
//@ texture MaskTexture ps_s1
//@ texture BurnTexture ps_s2
//@ bool refl
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[1];
#define refl ps_uniforms_vec4[0].x
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;
uniform sampler2D ps_s2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec4 c = texture2D(ps_s0, uv) * vFrontColor * texture2D(ps_s1, uv).a;
	if (refl > 0.5)
		c *= 1.0 - texture2D(ps_s2, uv).a;
	gl_FragColor = c;
}
