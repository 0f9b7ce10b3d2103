/*
 * Builds in code the scene that the app's scripts expect. It creates a camera object that carries
 * Usuario, manager and listaViews, a message panel, a top bar with its menu, and six inactive
 * panel roots, one per panelsReferencia.panels value. Each panel root then gets its script, and
 * the widgets made for that script are stored in its public fields. The small helpers below each
 * create a named object under a parent, optionally inactive, and add the text, input, image or
 * button components a widget needs. The panels are built inactive, so their scripts only get Awake
 * once something activates them, after every field here is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// Arranque: crea los objetos de la escena que los scripts buscan o enlazan, conectados como los conectaria la escena.
public static class inicio {
	public static void crearEscena(){
		// The camera object is active, so AddComponent sends Awake and OnEnable to Usuario,
		// manager and listaViews at once. This happens before any of their fields below are
		// assigned. The fields are only in place by the time Start runs.
		GameObject camara = new GameObject("Main Camera");
		camara.AddComponent<Camera>();
		camara.AddComponent<Usuario>();
		manager m = camara.AddComponent<manager>();
		listaViews l = camara.AddComponent<listaViews>();

		m.padreMsj = crear("pnlMensaje", null, false);
		m.padreMsj.AddComponent<Button>().onClick.AddListener(() => m.sendMsj("info", null, false));
		// Every message object starts inactive under the inactive panel and holds its own child
		// named Texto with an empty Text.
		m.mjsSuccess = mensaje("mjsSuccess", m.padreMsj);
		m.mjsWarn = mensaje("mjsWarn", m.padreMsj);
		m.mjsError = mensaje("mjsError", m.padreMsj);
		m.mjsInfo = mensaje("mjsInfo", m.padreMsj);
		m.mjsLoading = mensaje("mjsLoading", m.padreMsj);

		l.topBar = crear("topBar", null, false);
		l.topBarTexto = texto("Texto", l.topBar);
		barTitle titulo = crear("barTitle", l.topBar).AddComponent<barTitle>();
		titulo.btnMan = crear("btnMan", titulo.gameObject);
		titulo.btnWoman = crear("btnWoman", titulo.gameObject);
		// Menu is a root object, not a child of topBar. btnMenu's toggleMenu reaches it only
		// through this reference.
		l.Menu = crear("Menu", null, false);
		GameObject btnMenu = crear("btnMenu", l.topBar);
		btnMenu.AddComponent<Button>();
		btnMenu.AddComponent<toggleMenu>().menu = l.Menu;
		// The buttons made by ir get no click listener here, only a ButtomGo that holds the
		// destination panel.
		ir("btnPost", l.Menu, panelsReferencia.panels.pnlPost);
		ir("btnPerfil", l.Menu, panelsReferencia.panels.pnlPerfil);
		ir("btnPuntos", l.Menu, panelsReferencia.panels.pnlPuntos);
		boton("btnSalir", l.Menu, m.dieApp);

		// The order of this array fixes the indices used below: 0 login, 1 registro, 2 posts, 3
		// profile, 4 puntos, 5 remember. Reordering it hands each script the wrong view. Only
		// Post, Perfil and Puntos get menu text and showMenu true.
		l.referencias = new panelsReferencia[] {
			panel(panelsReferencia.panels.pnlLogin, "", false),
			panel(panelsReferencia.panels.pnlRegistro, "", false),
			panel(panelsReferencia.panels.pnlPost, "Publicaciones", true),
			panel(panelsReferencia.panels.pnlPerfil, "Perfil", true),
			panel(panelsReferencia.panels.pnlPuntos, "Puntos", true),
			panel(panelsReferencia.panels.pnlRemenber, "", false)
		};

		GameObject vista = l.referencias[0].vista;
		login lo = vista.AddComponent<login>();
		lo.inputCorreoTelefono = entrada("inpCorreoTelefono", vista);
		lo.inputPassword = entrada("inpPassword", vista);
		boton("btnIngresar", vista, lo.ingresar);
		boton("btnPoliticas", vista, lo.callPolitic);
		ir("btnRegistro", vista, panelsReferencia.panels.pnlRegistro);
		ir("btnRecordar", vista, panelsReferencia.panels.pnlRemenber);

		vista = l.referencias[1].vista;
		registro r = vista.AddComponent<registro>();
		r.inpNombreApellido = entrada("inpNombreApellido", vista);
		r.inpCorreo = entrada("inpCorreo", vista);
		r.inpTelefono = entrada("inpTelefono", vista);
		r.inpContrasena = entrada("inpContrasena", vista);
		// Hombre passes 1 and Mujer 0 to changeGenero. The profile panel below uses the same
		// numbers.
		r.inpHombre = opcion("inpHombre", vista, () => r.changeGenero(1));
		r.inpMujer = opcion("inpMujer", vista, () => r.changeGenero(0));
		// Each date button calls its own show method, but the form has a single listBox, made just
		// below, for all three.
		r.btnDia = fecha("btnDia", vista, r.showDias, "Dia");
		r.btnMes = fecha("btnMes", vista, r.showMeses, "Mes");
		r.btnAno = fecha("btnAno", vista, r.showAnos, "Año");
		r.listBox = lista(vista);
		boton("btnRegistrar", vista, r.registrar);
		ir("btnVolver", vista, panelsReferencia.panels.pnlLogin);

		vista = l.referencias[2].vista;
		loadPost lp = vista.AddComponent<loadPost>();
		lp.pnlPadreScroll = crear("scroll", vista);
		// The scroll area gets a RectTransform with a 1080 by 1920 rect.
		lp.pnlPadreScroll.AddComponent<RectTransform>().rect = new Rect(0, 0, 1080, 1920);
		lp.pnlGrid = crear("grid", lp.pnlPadreScroll);
		lp.pnlGrid.AddComponent<GridLayoutGroup>();
		// Arriba, fuera de la vista hasta que se desliza: se toca cuando hay publicaciones nuevas.
		lp.txtAyudaUp = texto("txtAyudaUp", lp.pnlPadreScroll, "Hay publicaciones nuevas", false);
		// loadNews starts inactive. When clicked, it calls getNews.
		lp.loadNews = boton("loadNews", lp.pnlPadreScroll, lp.getNews, false);
		lp.loadNews.AddComponent<Collider>();
		// loadNews sits 1500 above the scroll's origin and loadOlds 900 below it. Each carries a
		// Collider whose bounds are centred on that position.
		lp.loadNews.transform.localPosition = new Vector3(0, 1500, 0);
		lp.txtAyudaDown = texto("txtAyudaDown", lp.pnlPadreScroll, "Cargando publicaciones");
		lp.loadOlds = crear("loadOlds", lp.pnlPadreScroll);
		lp.loadOlds.AddComponent<Collider>();
		lp.loadOlds.transform.localPosition = new Vector3(0, -900, 0);

		// The card is built once, inactive, and kept as pnlPostPrefab, so it serves only as a
		// template for copies.
		GameObject tarjeta = crear("tarjeta", vista, false);
		pnlPublicacion pub = tarjeta.AddComponent<pnlPublicacion>();
		tarjeta.AddComponent<NativeShare>();
		texto("txtTitle", tarjeta);
		texto("txtDes", tarjeta);
		texto("txtInfo", tarjeta);
		texto("txtId", tarjeta);
		texto("txtFb", tarjeta);
		texto("txtFbPage", tarjeta);
		// The listeners here and on btnLink and btnCompartir are method groups of pub. The stub's
		// Instantiate therefore rebinds them to the copy's own pnlPublicacion.
		imagen(tarjeta).AddComponent<Button>().onClick.AddListener(pub.showBig);
		GameObject enviar = crear("pnlSend", tarjeta);
		boton("btnLink", enviar, pub.link);
		boton("btnCompartir", enviar, pub.share);
		lp.pnlPostPrefab = tarjeta;

		lp.ventana = crear("ventana", vista, false);
		imagen(lp.ventana);
		texto("Title", lp.ventana);
		texto("Des", lp.ventana);
		// The Text sits two levels down, under PanelInfo and then info.
		texto("Text", crear("info", crear("PanelInfo", lp.ventana)));
		boton("btnCerrar", lp.ventana, () => lp.ventana.SetActive(false));

		vista = l.referencias[3].vista;
		profile p = vista.AddComponent<profile>();
		p.objNombreApellido = entrada("objNombreApellido", vista);
		p.objCorreo = entrada("objCorreo", vista);
		p.objTelefono = entrada("objTelefono", vista);
		p.objContrasena = entrada("objContrasena", vista);
		p.objHombre = opcion("objHombre", vista, () => p.changeGenero(1));
		p.objMujer = opcion("objMujer", vista, () => p.changeGenero(0));
		p.buttonDia = fecha("buttonDia", vista, p.showDias, "Dia");
		p.buttonMes = fecha("buttonMes", vista, p.showMeses, "Mes");
		p.buttonAno = fecha("buttonAno", vista, p.showAnos, "Año");
		p.prefListBox = lista(vista);
		boton("btnGuardar", vista, p.registrar);
		boton("btnCerrarSesion", vista, p.closeSession);

		vista = l.referencias[4].vista;
		puntos pu = vista.AddComponent<puntos>();
		pu.pnlScroll = crear("pnlScroll", vista);
		pu.puntosString = texto("txtPuntos", pu.pnlScroll);
		pu.codAgregar = entrada("inpCodigo", pu.pnlScroll);
		boton("btnAgregar", pu.pnlScroll, pu.initAgregarPuntos);
		GameObject pop = crear("popCanjear", pu.pnlScroll, false);
		// The popup stays inactive until btnCanjear shows it, and its confirm panel is also
		// created inactive.
		boton("btnCanjear", pu.pnlScroll, () => pop.SetActive(true));
		popCanjear canje = pop.AddComponent<popCanjear>();
		canje.codigo = texto("txtCodigo", pop);
		canje.confirm = crear("confirm", pop, false);
		canje.ptsConfirm = texto("txtPuntos", canje.confirm);
		// ptsPnl and puntosString point to the same GameObject, so a text set through either shows
		// in both.
		canje.ptsPnl = pu.puntosString;
		boton("btnAceptar", canje.confirm, canje.aceptoCanje);
		boton("btnDenegar", canje.confirm, canje.denegoCanje);
		pu.pnlVerificacion = crear("pnlVerificacion", vista);
		boton("btnEnviar", pu.pnlVerificacion, pu.sendEmail);
		// The code is entered as five separate inputs, n1 to n5, and the remember panel below does
		// the same.
		pu.n1 = entrada("n1", pu.pnlVerificacion);
		pu.n2 = entrada("n2", pu.pnlVerificacion);
		pu.n3 = entrada("n3", pu.pnlVerificacion);
		pu.n4 = entrada("n4", pu.pnlVerificacion);
		pu.n5 = entrada("n5", pu.pnlVerificacion);
		boton("btnConfirmar", pu.pnlVerificacion, pu.confirmarCodigo);

		vista = l.referencias[5].vista;
		remember re = vista.AddComponent<remember>();
		// pnlUno, pnlDos and pnlTres are all created active, and nothing here hides the later
		// steps.
		re.pnlUno = crear("pnlUno", vista);
		re.inputEmail = entrada("inpCorreo", re.pnlUno);
		boton("btnEnviar", re.pnlUno, re.rememberCodigo);
		ir("btnVolver", re.pnlUno, panelsReferencia.panels.pnlLogin);
		re.pnlDos = crear("pnlDos", vista);
		re.n1 = entrada("n1", re.pnlDos);
		re.n2 = entrada("n2", re.pnlDos);
		re.n3 = entrada("n3", re.pnlDos);
		re.n4 = entrada("n4", re.pnlDos);
		re.n5 = entrada("n5", re.pnlDos);
		boton("btnValidar", re.pnlDos, re.validateCodigo);
		boton("btnReenviar", re.pnlDos, re.goPnlUno);
		re.pnlTres = crear("pnlTres", vista);
		re.pass1 = entrada("inpPass1", re.pnlTres);
		re.pass2 = entrada("inpPass2", re.pnlTres);
		boton("btnCambiar", re.pnlTres, re.changePass);
	}

	static panelsReferencia panel(panelsReferencia.panels tipo, string textMenu, bool showMenu){
		panelsReferencia r = new panelsReferencia();
		r.paneles = tipo;
		// The view is a root object named after the enum value, for example "pnlLogin", and starts
		// inactive.
		r.vista = crear(tipo.ToString(), null, false);
		r.textMenu = textMenu;
		r.showMenu = showMenu;
		return r;
	}

	static GameObject crear(string nombre, GameObject padre, bool activo = true){
		GameObject go = new GameObject(nombre);
		// The active state is set while the object still has no parent or components. With activo
		// false, nothing added later is woken until the object is activated.
		go.SetActive(activo);
		if(padre != null)
			go.transform.SetParent(padre.transform);
		return go;
	}

	static GameObject texto(string nombre, GameObject padre, string valor = "", bool activo = true){
		GameObject go = crear(nombre, padre, activo);
		// The text defaults to the empty string, so only txtAyudaUp, txtAyudaDown and the date
		// labels start with visible words.
		go.AddComponent<Text>().text = valor;
		return go;
	}

	static GameObject mensaje(string nombre, GameObject padre){
		GameObject go = crear(nombre, padre, false);
		texto("Texto", go);
		return go;
	}

	static GameObject entrada(string nombre, GameObject padre){
		GameObject go = crear(nombre, padre);
		// The InputField and Image share one object, and no child Text is created for the input.
		go.AddComponent<InputField>();
		go.AddComponent<Image>();
		return go;
	}

	static GameObject imagen(GameObject padre){
		// The method returns the inner imgPublish, not pnlImg, so a Button added to its result
		// lands on the image.
		GameObject go = crear("imgPublish", crear("pnlImg", padre));
		go.AddComponent<Image>();
		return go;
	}

	static GameObject boton(string nombre, GameObject padre, UnityAction accion, bool activo = true){
		GameObject go = crear(nombre, padre, activo);
		go.AddComponent<Button>().onClick.AddListener(accion);
		return go;
	}

	static GameObject ir(string nombre, GameObject padre, panelsReferencia.panels destino){
		GameObject go = crear(nombre, padre);
		go.AddComponent<Button>();
		go.AddComponent<ButtomGo>().panel = destino;
		return go;
	}

	// Un boton con su texto, como Hombre y Mujer.
	static GameObject opcion(string nombre, GameObject padre, UnityAction accion){
		GameObject go = boton(nombre, padre, accion);
		texto("Text", go);
		return go;
	}

	// Los botones de fecha tienen "Text" y luego "Key".
	static GameObject fecha(string nombre, GameObject padre, UnityAction accion, string etiqueta){
		GameObject go = boton(nombre, padre, accion);
		texto("Text", go, etiqueta);
		// Key starts as "0" before any choice is made, while Text shows the label passed in.
		texto("Key", go, "0");
		return go;
	}

	static GameObject lista(GameObject padre){
		GameObject go = crear("listBox", padre, false);
		listBox lb = go.AddComponent<listBox>();
		lb.prefabPadre = crear("contenido", go);
		// The option template is inactive and is kept in prefabButton beside the visible
		// "contenido" parent.
		lb.prefabButton = crear("opcion", go, false);
		ButtonVertical bv = lb.prefabButton.AddComponent<ButtonVertical>();
		// The listener is a method group of bv, so the stub's Instantiate rebinds it to each
		// copy's ButtonVertical.
		lb.prefabButton.AddComponent<Button>().onClick.AddListener(bv.click);
		texto("Text", lb.prefabButton);
		texto("Key", lb.prefabButton);
		return go;
	}
}
