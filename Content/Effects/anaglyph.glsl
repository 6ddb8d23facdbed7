// Effect "anaglyph" (Render3D.Draw, 3D modes 2 and 3): keeps the colour channels of one eye and
// scales the result by alpha. col 1: red only (left eye); 2: green and blue (cyan, Red/Cyan);
// 3: blue only (Red/Blue); any other value keeps all channels.
// Content/Content.targets (task WriteMgfxEffect) turns this file into anaglyph.xnb. Parameters, in order:
//@ texture Texture ps_s0
//@ int col
//@ float alpha
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[2];
#define col ps_uniforms_vec4[0].x
#define alpha ps_uniforms_vec4[1].x
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	vec3 keep = vec3(1.0);
	if (abs(col - 1.0) < 0.5) keep = vec3(1.0, 0.0, 0.0);
	else if (abs(col - 2.0) < 0.5) keep = vec3(0.0, 1.0, 1.0);
	else if (abs(col - 3.0) < 0.5) keep = vec3(0.0, 0.0, 1.0);
	gl_FragColor = vec4(c.rgb * keep, c.a) * alpha;
}
