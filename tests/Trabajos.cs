/*
 * Each test makes its own Escenario, seeds data as the store would through Tienda, then opens the
 * app and drives it with Hacer. It then checks the screen, the log, the session file and the rows
 * read back from the service. Updates with @where id=1 target the member seeded first. Some tests
 * stop the service or turn off reachability partway, to see how the app reports failures.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job, through the app's start in the player, against the service replacement.
public class Trabajos
{
	[Fact]
	public void Arranque()
	{
		using var e = new Escenario();
		e.Miembro();
		e.Abrir();
		Assert.Equal("pnlLogin", e.Panel);
		e.Entrar("ana@x.com", "clave");
		// The name changes only in the database, so the welcome after reopening says Anita only if
		// the saved session makes the app fetch the member again.
		e.Tienda("put", "appuser", "{\"@where\":\"id=1\",\"nombre\":\"Anita\"}");
		e.Abrir();
		Assert.Equal("Bienvenido Anita al App Raltavex", e.Mensaje);
		Assert.Equal("pnlPost", e.Panel);
		// The session the app saves in its data folder must not contain the password.
		Assert.DoesNotContain("clave", File.ReadAllText(Path.Combine(e.carpeta, "data", "session.txt")));
		// With the service closed, the next start fails, and its message must name the service
		// address.
		e.servicio.Detener();
		e.Abrir();
		Assert.Contains(e.url, e.Mensaje);
		// Reachability is static and stays off for the rest of this test; each new Escenario sets
		// it back.
		Application.internetReachability = NetworkReachability.NotReachable;
		e.Abrir();
		Assert.Equal("Conectate a internet para utilizar la aplicación", e.Mensaje);
	}

	[Fact]
	public void Ingreso()
	{
		using var e = new Escenario();
		e.Miembro(telefono: "5512345678");
		e.Abrir();
		// Only the password is typed, so the empty-user check must answer first.
		e.Hacer("type pnlLogin/inpPassword clave", "tap pnlLogin/btnIngresar");
		Assert.Equal("El correo o teléfono esta vacio", e.Mensaje);
		e.Entrar("ana@x.com", "mala");
		Assert.Equal("Acceso Incorrecto", e.Mensaje);
		e.Entrar("ana@x.com", "clave");
		Assert.Equal("Bienvenido Ana al App Raltavex", e.Mensaje);
		Assert.DoesNotContain("clave", File.ReadAllText(Path.Combine(e.carpeta, "data", "session.txt")));
		// Without the session file the reopened app stays on login, so the phone number can be
		// tried as the user name.
		File.Delete(Path.Combine(e.carpeta, "data", "session.txt"));
		e.Abrir();
		e.Entrar("5512345678", "clave");
		Assert.Equal("pnlPost", e.Panel);
		Assert.Equal("ana@x.com", Camera.main.GetComponent<Usuario>().email);
	}

	[Fact]
	public void Registro()
	{
		using var e = new Escenario();
		e.Miembro();
		e.Abrir();
		// The email already belongs to the seeded member, and the password holds a quote that is
		// checked in the stored row below.
		e.Hacer("tap pnlLogin/btnRegistro", "type pnlRegistro/inpNombreApellido José Luis", "type pnlRegistro/inpCorreo ana@x.com",
			"type pnlRegistro/inpContrasena cla\"ve2", "tap pnlRegistro/btnRegistrar");
		Assert.Equal("Este correo o teléfono ya esta en uso", e.Mensaje);
		// A [i] suffix counts same-named siblings from zero. Month option 2 is Marzo, day option
		// 14 is 15, and year option 30 is thirty years before the current one, as the row checks
		// below expect.
		e.Hacer("type pnlRegistro/inpCorreo luis@x.com", "tap pnlRegistro/inpHombre",
			"tap pnlRegistro/btnMes", "tap pnlRegistro/listBox/contenido/opcion(Clone)[2]",
			"tap pnlRegistro/btnDia", "tap pnlRegistro/listBox/contenido/opcion(Clone)[14]",
			"tap pnlRegistro/btnAno", "tap pnlRegistro/listBox/contenido/opcion(Clone)[30]");
		Assert.Equal("Marzo", e.Texto("pnlRegistro/btnMes/Text"));
		Assert.Null(Jugador.Buscar("pnlRegistro/listBox"));
		e.Hacer("tap pnlRegistro/btnRegistrar");
		Assert.Equal("Bienvenido José Luis al App Raltavex", e.Mensaje);
		Assert.Equal("pnlPost", e.Panel);
		string fila = e.Tienda("get", "appuser", "{\"email\":\"luis@x.com\"}");
		// Rows come back with every value as a JSON string; tapping inpHombre stores genero 1, and
		// the untouched phone stores 0.
		Assert.Contains("\"genero\":\"1\",", fila);
		Assert.Contains("\"fechaNac\":\"" + (DateTime.Now.Year - 30) + "-3-15\"", fila);
		Assert.Contains("\"telefono\":\"0\"", fila);
		// The service's JSON writer escapes the quote in cla"ve2, so the row shows cla\"ve2.
		Assert.Contains("\"password\":\"cla\\\"ve2\"", fila);

		// Signing out and registering again without typing must be refused and must leave the
		// registro pane showing.
		e.Hacer("tap Menu/btnPerfil", "tap pnlPerfil/btnCerrarSesion", "tap pnlLogin/btnRegistro", "tap pnlRegistro/btnRegistrar");
		Assert.Equal("Este correo o teléfono ya esta en uso", e.Mensaje);
		Assert.Equal("pnlRegistro", e.Panel);
		// In a fresh scene with no date picked, fechaNac is stored as an empty string.
		e.Abrir();
		e.Hacer("tap pnlLogin/btnRegistro", "type pnlRegistro/inpNombreApellido Eva", "type pnlRegistro/inpCorreo eva@x.com",
			"type pnlRegistro/inpContrasena clave", "tap pnlRegistro/btnRegistrar");
		Assert.Equal("pnlPost", e.Panel);
		Assert.Contains("\"fechaNac\":\"\"", e.Tienda("get", "appuser", "{\"email\":\"eva@x.com\"}"));
	}

	[Fact]
	public void Publicaciones()
	{
		using var e = new Escenario();
		e.Miembro();
		// Six posts are created. Number 6 has an empty info and Facebook link, number 5 points its
		// image at no.png (which the service answers with 404), and the rest use img.png.
		for (int i = 1; i <= 6; i++)
			e.Tienda("post", "post", "{\"titulo\":\"Promoción " + i + "\",\"mensaje\":\"Texto " + i + "\",\"info\":\"" + (i == 6 ? "" : "Info") + "\",\"linkFb\":\"" + (i == 6 ? "" : "http://fb.example/" + i)
				+ "\",\"linkWeb\":\"http://web.example/" + i + "\",\"linkImg\":\"" + e.url + (i == 5 ? "no.png" : "img.png") + "\"}");
		e.Abrir();
		e.Entrar("ana@x.com", "clave");
		Transform grid = Jugador.Buscar("pnlPost/scroll/grid").transform;
		// All six posts end up in the grid, named by id and newest first.
		Assert.Equal(new[] { "6", "5", "4", "3", "2", "1" }, grid.Cast<Transform>().Select(t => t.name));
		// The logged request for up to four posts below id 3 shows that older posts were fetched
		// as a second page.
		Assert.Contains("{\"@order\":\"id desc\",\"@limit\":\"4\",\"@where\":\"id<3\"}", e.Log);
		Assert.Equal("Promoción 5", e.Texto("pnlPost/scroll/grid/5/txtTitle"));
		Assert.Equal("Texto 5", e.Texto("pnlPost/scroll/grid/5/txtDes"));
		Assert.Equal("Info", e.Texto("pnlPost/scroll/grid/5/txtInfo"));
		Assert.Equal("", e.Texto("pnlPost/scroll/grid/6/txtInfo"));
		// A post whose image downloaded gets a sprite from it; the 404 for no.png leaves post 5
		// with none.
		Assert.Equal(3, Jugador.Buscar("pnlPost/scroll/grid/4/pnlImg/imgPublish").GetComponent<Image>().sprite.texture.height);
		Assert.Null(Jugador.Buscar("pnlPost/scroll/grid/5/pnlImg/imgPublish").GetComponent<Image>().sprite);
		Assert.Null(Jugador.Buscar("pnlPost/scroll/grid/6/pnlSend/btnLink"));
		Assert.NotNull(Jugador.Buscar("pnlPost/scroll/grid/5/pnlSend/btnLink"));
		Assert.Null(Jugador.Buscar("pnlPost/scroll/loadOlds"));

		e.Tienda("post", "post", "{\"titulo\":\"Nueva\",\"mensaje\":\"Hoy\",\"info\":\"\",\"linkFb\":\"http://fb.example/7\",\"linkWeb\":\"http://web.example/7\",\"linkImg\":\"" + e.url + "img.png\"}");
		// Post 7 is added only in the store; after the wait, loadNews must put it above post 6
		// without logging a failure.
		e.Hacer("wait 16", "tap pnlPost/scroll/loadNews");
		Assert.Equal(new[] { "7", "6" }, grid.Cast<Transform>().Take(2).Select(t => t.name));
		Assert.DoesNotContain("Fallo en getPost", e.Log);

		e.Hacer("tap pnlPost/scroll/grid/7/pnlImg/imgPublish");
		Assert.Equal("Nueva", e.Texto("pnlPost/ventana/Title"));
		e.Hacer("tap pnlPost/ventana/btnCerrar", "tap pnlPost/scroll/grid/7/pnlSend/btnLink", "tap pnlPost/scroll/grid/7/pnlSend/btnCompartir");
		// Opening a link and sharing show up only as lines in the captured console output; the
		// share text joins the store name, the title and the web link.
		Assert.Contains("OpenURL: http://fb.example/7", e.Log);
		Assert.Contains("Compartir: Raltavex Premium Outlet Store - Nueva \n http://web.example/7", e.Log);

		// With the service gone, loadNews must show the getPost failure and keep the seven posts
		// already shown.
		e.servicio.Detener();
		e.Hacer("tap pnlPost/scroll/loadNews");
		Assert.StartsWith("Fallo en getPost", e.Mensaje);
		Assert.Equal(7, grid.Cast<Transform>().Count());
	}

	[Fact]
	public void Puntos()
	{
		using var e = new Escenario();
		e.Miembro();
		// A post answers {"id":N}, and splitting on ':' and '}' leaves N, so {"id":1} gives "1",
		// the code typed below.
		string codigo = e.Tienda("post", "accion", "{\"idTipo\":\"4\",\"puntos\":\"50\"}").Split(':', '}')[1];
		e.Abrir();
		e.Entrar("ana@x.com", "clave");
		// The member is not verified yet, so the points pane first asks for the mailed code, which
		// the app logs.
		e.Hacer("tap Menu/btnPuntos", "tap pnlPuntos/pnlVerificacion/btnEnviar");
		Assert.Equal("Ve a tu correo para obtener el codigo de confirmacion", e.Mensaje);
		string[] n = e.Codigo;
		// One wrong digit in n1 is enough for the invalid code message.
		e.Hacer("type pnlPuntos/pnlVerificacion/n1 x", "tap pnlPuntos/pnlVerificacion/btnConfirmar");
		Assert.Equal("Codigo invalido verifica tu codigo o vuelve a enviar otro codigo", e.Mensaje);
		// Each of the five boxes n1 to n5 takes one digit from Codigo.
		for (int i = 0; i < 5; i++) e.Hacer("type pnlPuntos/pnlVerificacion/n" + (i + 1) + " " + n[i]);
		e.Hacer("tap pnlPuntos/pnlVerificacion/btnConfirmar");
		Assert.Equal("Verificado exitosamente", e.Mensaje);
		Assert.Equal("0 Puntos", e.Texto("pnlPuntos/pnlScroll/txtPuntos"));

		// A code with a letter is refused, and the real one adds its 50 points; tapping Agregar
		// again afterwards must be refused.
		e.Hacer("type pnlPuntos/pnlScroll/inpCodigo 1a", "tap pnlPuntos/pnlScroll/btnAgregar");
		Assert.Equal("Verifica tu codigo", e.Mensaje);
		e.Hacer("type pnlPuntos/pnlScroll/inpCodigo " + codigo, "tap pnlPuntos/pnlScroll/btnAgregar");
		Assert.Equal("Tus puntos han sido agregados", e.Mensaje);
		Assert.Equal("50 Puntos", e.Texto("pnlPuntos/pnlScroll/txtPuntos"));
		e.Hacer("tap pnlPuntos/pnlScroll/btnAgregar");
		Assert.Equal("Verifica tu codigo", e.Mensaje);

		// Points set to 120 in the store show after leaving and reopening the points pane, so that
		// pane reads them again.
		e.Tienda("put", "appuser", "{\"@where\":\"id=1\",\"puntos\":\"120\"}");
		e.Hacer("tap Menu/btnPost", "tap Menu/btnPuntos");
		Assert.Equal("120 Puntos", e.Texto("pnlPuntos/pnlScroll/txtPuntos"));
	}

	[Fact]
	public void Canje()
	{
		using var e = new Escenario();
		e.Miembro();
		// Setting verificado to 1 in the store skips the code step, and 100 points leave room for
		// the 30 redeemed below.
		e.Tienda("put", "appuser", "{\"@where\":\"id=1\",\"puntos\":\"100\",\"verificado\":\"1\"}");
		e.Abrir();
		e.Entrar("ana@x.com", "clave");
		e.Hacer("tap Menu/btnPuntos", "tap pnlPuntos/pnlScroll/btnCanjear");
		Assert.Equal("Codigo: 1", e.Texto("pnlPuntos/pnlScroll/popCanjear/txtCodigo"));
		Assert.Null(Jugador.Buscar("pnlPuntos/pnlScroll/popCanjear/confirm"));
		// An idTipo 5 action for member 1 stands for the store asking to redeem 30 points; six
		// seconds of frames let the open pop pick it up.
		e.Tienda("post", "accion", "{\"idTipo\":\"5\",\"idAppUser\":\"1\",\"puntos\":\"30\"}");
		e.Hacer("wait 6");
		Assert.Equal("30 Puntos", e.Texto("pnlPuntos/pnlScroll/popCanjear/confirm/txtPuntos"));
		e.Hacer("tap pnlPuntos/pnlScroll/popCanjear/confirm/btnAceptar");
		Assert.Equal("Canjeado", e.Mensaje);
		// Accepting takes 100 − 30 = 70 points, both on screen and in the member's row.
		Assert.Equal("70 Puntos", e.Texto("pnlPuntos/pnlScroll/txtPuntos"));
		Assert.Contains("\"puntos\":\"70\"", e.Tienda("get", "appuser", "{}"));

		e.Tienda("post", "accion", "{\"idTipo\":\"5\",\"idAppUser\":\"1\",\"puntos\":\"20\"}");
		e.Hacer("tap pnlPuntos/pnlScroll/btnCanjear", "tap pnlPuntos/pnlScroll/popCanjear/confirm/btnDenegar");
		Assert.Equal("El canje ha sido cancelado", e.Mensaje);
		// Denying the second request, action id 2, marks it confirmada -1.
		Assert.Contains("\"confirmada\":\"-1\"", e.Tienda("get", "accion", "{\"id\":\"2\"}"));

		e.Tienda("post", "accion", "{\"idTipo\":\"5\",\"idAppUser\":\"1\",\"puntos\":\"500\"}");
		e.Hacer("tap pnlPuntos/pnlScroll/btnCanjear", "tap pnlPuntos/pnlScroll/popCanjear/confirm/btnAceptar");
		// A request for 500 points against the 70 held must give the insufficient points message.
		Assert.Equal("Tus puntos son insuficientes, sigue comprando en tu tienda favorita", e.Mensaje);
	}

	[Fact]
	public void Perfil()
	{
		using var e = new Escenario();
		e.Miembro();
		// The second member supplies an email that collides when Ana tries to take it.
		e.Miembro("beto@x.com", "5559999");
		e.Abrir();
		e.Entrar("ana@x.com", "clave");
		e.Hacer("tap Menu/btnPerfil");
		Assert.Equal("5551234", Jugador.Buscar("pnlPerfil/objTelefono").GetComponent<InputField>().text);
		// fechaNac 1990-5-7 and genero 0 fill the pickers as day 7, Mayo and 1990, with the Mujer
		// box checked.
		Assert.Equal(new[] { "7", "Mayo", "1990", "✓ Mujer" }, new[] { "buttonDia", "buttonMes", "buttonAno", "objMujer" }.Select(b => e.Texto("pnlPerfil/" + b + "/Text")));
		e.Hacer("type pnlPerfil/objCorreo beto@x.com", "tap pnlPerfil/btnGuardar");
		Assert.Equal("Este correo o teléfono ya esta en uso", e.Mensaje);
		// Day option 30 is 31 and month option 1 is Febrero, so the date 1990-2-31 is rejected;
		// month option 11 then gives Diciembre, and 1990-12-31 saves.
		e.Hacer("type pnlPerfil/objCorreo ana@x.com", "type pnlPerfil/objNombreApellido Ana Paula", "tap pnlPerfil/objHombre",
			"tap pnlPerfil/buttonDia", "tap pnlPerfil/listBox/contenido/opcion(Clone)[30]",
			"tap pnlPerfil/buttonMes", "tap pnlPerfil/listBox/contenido/opcion(Clone)[1]", "tap pnlPerfil/btnGuardar");
		Assert.Equal("La fecha de nacimiento no es valida", e.Mensaje);
		e.Hacer("tap pnlPerfil/buttonMes", "tap pnlPerfil/listBox/contenido/opcion(Clone)[11]", "tap pnlPerfil/btnGuardar");
		Assert.Equal("Perfil actualizado con exito", e.Mensaje);
		Assert.Equal("pnlPost", e.Panel);
		string fila = e.Tienda("get", "appuser", "{\"id\":\"1\"}");
		Assert.Contains("\"nombre\":\"Ana Paula\"", fila);
		Assert.Contains("\"fechaNac\":\"1990-12-31\"", fila);
		Assert.Contains("\"genero\":\"1\"", fila);

		e.Hacer("tap Menu/btnPerfil", "tap pnlPerfil/btnCerrarSesion");
		Assert.Equal("pnlLogin", e.Panel);
		Assert.Equal("", File.ReadAllText(Path.Combine(e.carpeta, "data", "session.txt")).Trim());
	}

	[Fact]
	public void Recuperacion()
	{
		using var e = new Escenario();
		e.Miembro();
		e.Abrir();
		e.Hacer("tap pnlLogin/btnRecordar", "type pnlRemenber/pnlUno/inpCorreo ana@x.com", "tap pnlRemenber/pnlUno/btnEnviar");
		Assert.Equal("Ve a tu correo para verificar el codigo de solicitud", e.Mensaje);
		string[] n = e.Codigo;
		e.Hacer("type pnlRemenber/pnlDos/n1 x", "tap pnlRemenber/pnlDos/btnValidar");
		Assert.Equal("Codigo invalido verifica tu codigo o vuelve a enviar otro codigo", e.Mensaje);
		for (int i = 0; i < 5; i++) e.Hacer("type pnlRemenber/pnlDos/n" + (i + 1) + " " + n[i]);
		// The new password holds a quote, and a differing confirmation must give the mismatch
		// message.
		e.Hacer("tap pnlRemenber/pnlDos/btnValidar", "type pnlRemenber/pnlTres/inpPass1 nue\"va", "type pnlRemenber/pnlTres/inpPass2 otra", "tap pnlRemenber/pnlTres/btnCambiar");
		Assert.Equal("Tus contraseña no coinciden, verifica los dos datos", e.Mensaje);
		e.Hacer("type pnlRemenber/pnlTres/inpPass2 nue\"va", "tap pnlRemenber/pnlTres/btnCambiar");
		Assert.Equal("Contraseña exitosamente modificada", e.Mensaje);
		Assert.Equal("pnlLogin", e.Panel);
		e.Entrar("ana@x.com", "nue\"va");
		Assert.Equal("pnlPost", e.Panel);
	}

	[Fact]
	public void Navegacion()
	{
		using var e = new Escenario();
		e.Miembro();
		e.Abrir();
		e.Hacer("tap pnlLogin/btnPoliticas");
		Assert.Contains("OpenURL: " + e.url, e.Log);
		e.Entrar("ana@x.com", "clave");
		// The seeded member has genero 0, so only the woman button shows in the title bar.
		Assert.NotNull(Jugador.Buscar("topBar/barTitle/btnWoman"));
		Assert.Null(Jugador.Buscar("topBar/barTitle/btnMan"));
		// btnMenu toggles the menu: the first tap after signing in hides it, and the second shows
		// it again.
		e.Hacer("tap topBar/btnMenu");
		Assert.Null(Jugador.Buscar("Menu"));
		e.Hacer("tap topBar/btnMenu", "tap Menu/btnPerfil");
		Assert.Equal("pnlPerfil", e.Panel);
		e.Hacer("tap Menu/btnPuntos");
		Assert.Equal("pnlPuntos", e.Panel);
		e.Hacer("tap Menu/btnPost");
		Assert.Equal("pnlPost", e.Panel);
		e.Hacer("tap Menu/btnSalir");
		// Salir sets EngineLoop.quit, which ends the player's main loop.
		Assert.True(EngineLoop.quit);
	}
}
