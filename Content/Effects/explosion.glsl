// Effect "explosion" (Polygon.AddHole): copies PolyTex, cleared (transparent) inside the circle of
// radius size around (X, Y) when hole is set. X, Y, size are in the texture's pixels, width and
// height its size in pixels. burn is unused (always false).
// Content/Content.targets (task WriteMgfxEffect) turns this file into explosion.xnb. Parameters, in order:
//@ texture PolyTex ps_s0
//@ float X
//@ float Y
//@ int size
//@ float width
//@ float height
//@ bool hole
//@ bool burn
#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[7];
#define X ps_uniforms_vec4[0].x
#define Y ps_uniforms_vec4[1].x
#define size ps_uniforms_vec4[2].x
#define width ps_uniforms_vec4[3].x
#define height ps_uniforms_vec4[4].x
#define hole ps_uniforms_vec4[5].x
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec4 c = texture2D(ps_s0, uv) * vFrontColor;
	if (hole > 0.5 && distance(uv * vec2(width, height), vec2(X, Y)) < size)
		c = vec4(0.0);
	gl_FragColor = c;
}
