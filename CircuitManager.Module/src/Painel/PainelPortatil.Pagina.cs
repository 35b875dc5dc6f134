namespace CircuitManager.Module.Painel;

public static partial class PainelPortatil
{
    /// <summary>
    /// A página do painel. {{TITULO}}, {{REUNIOES}} (as chaves das anotações das reuniões) e
    /// {{DADOS}} (o envelope) são trocados na geração; ao salvar, o script grava uma cópia desta
    /// mesma página com o envelope novo (cifrado de novo com a mesma senha) no lugar do original.
    /// </summary>
    private const string Pagina = """
<!DOCTYPE html>
<html lang="pt-BR">
<head>
<meta charset="utf-8">
<meta name="viewport" content="width=device-width, initial-scale=1">
<title>{{TITULO}}</title>
<style>
body{font-family:system-ui,-apple-system,"Segoe UI",Roboto,sans-serif;margin:0;background:#f3f4f6;color:#1f2328}
header{background:#2f4f7f;color:#fff;padding:12px 14px}
header h1{font-size:1.15em;margin:0}
header div{opacity:.85;font-size:.88em;margin-top:2px}
nav{display:flex;overflow-x:auto;background:#fff;box-shadow:0 1px 2px #0002;position:sticky;top:0;z-index:1}
nav button{background:none;color:#4b5563;border-radius:0;border-bottom:3px solid transparent;white-space:nowrap;padding:10px 12px}
nav button.ativo{color:#2f4f7f;border-bottom-color:#2f4f7f;font-weight:600}
main{padding:4px 10px 90px;max-width:900px;margin:auto}
section{background:#fff;border-radius:10px;padding:10px 12px;margin:10px 0;box-shadow:0 1px 2px #0002}
h2{font-size:1.02em;margin:2px 0 8px;color:#2f4f7f}
.item{border-top:1px solid #e5e7eb;padding:8px 0;display:flex;gap:10px;align-items:flex-start}
.item:first-of-type{border-top:0}
.texto{flex:1;min-width:0}
.muted{color:#6b7280;font-size:.85em}
.chip{display:inline-block;border-radius:10px;padding:1px 8px;font-size:.8em;margin:2px 4px 2px 0;background:#e5e7eb}
.ok{background:#dcfce7;color:#166534}.pend{background:#fee2e2;color:#991b1b}.info{background:#dbeafe;color:#1e40af}
.foto{width:44px;height:44px;border-radius:50%;object-fit:cover;flex:none;display:flex;align-items:center;justify-content:center;color:#fff;font-weight:600;background:#4a6fa5}
.hora{font-variant-numeric:tabular-nums;min-width:3.2em;color:#2f4f7f;font-weight:600}
.kpis{display:grid;grid-template-columns:repeat(auto-fit,minmax(140px,1fr));gap:8px}
.kpi{border:1px solid #e5e7eb;border-radius:8px;padding:8px}
.kpi .valor{font-size:1.4em;font-weight:600}
.sobe{color:#166534}.desce{color:#991b1b}
table{border-collapse:collapse;width:100%;font-size:.88em}
td,th{border-bottom:1px solid #e5e7eb;padding:4px;text-align:left}
td.n,th.n{text-align:right;font-variant-numeric:tabular-nums}
textarea,input{width:100%;box-sizing:border-box;font:inherit;font-size:1rem;padding:6px;border:1px solid #c8ccd2;border-radius:6px}
textarea{min-height:70px;margin-top:6px}
.editavel{border:1px dashed #c8ccd2;border-radius:6px;padding:6px;min-height:40px}
button{font:inherit;border:0;border-radius:6px;padding:7px 12px;background:#2f4f7f;color:#fff;cursor:pointer}
button.leve{background:#e5e7eb;color:#1f2328;padding:4px 10px}
.barra{position:fixed;bottom:0;left:0;right:0;background:#fff;box-shadow:0 -1px 4px #0003;padding:10px;display:flex;gap:8px;justify-content:center}
.erro{color:#991b1b;margin-top:8px}
a{color:#2f4f7f}
img.pagina{width:100%;border:1px solid #e5e7eb;margin-top:6px}
</style>
</head>
<body>
<header><h1 id="titulo">Painel portátil</h1><div id="sub"></div></header>
<nav id="abas"></nav>
<main id="app">
<section id="cadeado" hidden>
<h2>Painel protegido</h2>
<p class="muted">Digite a senha do painel para abrir.</p>
<form id="formSenha"><input type="password" id="senha" autocomplete="current-password"><p><button>Abrir</button></p></form>
<div class="erro" id="erro"></div>
</section>
</main>
<div class="barra" id="barra" hidden></div>
<script type="application/json" id="painel-dados">{{DADOS}}</script>
<script>
'use strict';
// The page as it came, to write a copy of it with the notes.
const MODELO = '<!DOCTYPE html>\n' + document.documentElement.outerHTML;
const ENV = JSON.parse(document.getElementById('painel-dados').textContent);
const REUNIOES = {{REUNIOES}};
const $ = id => document.getElementById(id);
let C = null, D = null, chaves = null, alterado = false;

function b64d(s) { const b = atob(s), a = new Uint8Array(b.length); for (let i = 0; i < b.length; i++) a[i] = b.charCodeAt(i); return a; }
function b64e(a) { let s = ''; for (let i = 0; i < a.length; i += 0x8000) s += String.fromCharCode.apply(null, a.subarray(i, i + 0x8000)); return btoa(s); }
function juntar(a, b) { const r = new Uint8Array(a.length + b.length); r.set(a); r.set(b, a.length); return r; }

// PBKDF2-SHA256 gives 256 bits; HMAC-SHA256 of them over "aes" and "mac" gives the AES-CBC and the HMAC keys.
async function derivar(senha) {
  const base = await crypto.subtle.importKey('raw', new TextEncoder().encode(senha), 'PBKDF2', false, ['deriveBits']);
  const bits = await crypto.subtle.deriveBits({name: 'PBKDF2', hash: 'SHA-256', salt: b64d(ENV.Sal), iterations: ENV.Iteracoes}, base, 256);
  const mestre = await crypto.subtle.importKey('raw', bits, {name: 'HMAC', hash: 'SHA-256'}, false, ['sign']);
  const parte = async nome => crypto.subtle.sign('HMAC', mestre, new TextEncoder().encode(nome));
  return {
    aes: await crypto.subtle.importKey('raw', await parte('aes'), {name: 'AES-CBC'}, false, ['encrypt', 'decrypt']),
    mac: await crypto.subtle.importKey('raw', await parte('mac'), {name: 'HMAC', hash: 'SHA-256'}, false, ['sign', 'verify'])
  };
}
async function abrir(senha) {
  const k = await derivar(senha), iv = b64d(ENV.Iv), cifra = b64d(ENV.Cifra);
  if (!await crypto.subtle.verify('HMAC', k.mac, b64d(ENV.Mac), juntar(iv, cifra))) return false;
  C = JSON.parse(new TextDecoder().decode(await crypto.subtle.decrypt({name: 'AES-CBC', iv}, k.aes, cifra)));
  chaves = k;
  return true;
}
async function envelope() {
  if (!chaves) return Object.assign({}, ENV, {Conteudo: C});
  const iv = crypto.getRandomValues(new Uint8Array(16));
  const cifra = new Uint8Array(await crypto.subtle.encrypt({name: 'AES-CBC', iv}, chaves.aes, new TextEncoder().encode(JSON.stringify(C))));
  const mac = new Uint8Array(await crypto.subtle.sign('HMAC', chaves.mac, juntar(iv, cifra)));
  return Object.assign({}, ENV, {Iv: b64e(iv), Cifra: b64e(cifra), Mac: b64e(mac)});
}

function el(tag, atributos, ...filhos) {
  const e = document.createElement(tag);
  for (const k in atributos || {}) {
    if (k.startsWith('on')) e[k] = atributos[k]; else if (k === 'class') e.className = atributos[k]; else e.setAttribute(k, atributos[k]);
  }
  for (const f of filhos) if (f != null && f !== '') e.append(f);
  return e;
}
const DIAS = ['Domingo','Segunda','Terça','Quarta','Quinta','Sexta','Sábado'];
function dataCurta(s) { return s ? new Date(s.length > 10 ? s : s + 'T12:00:00').toLocaleDateString('pt-BR', {day: '2-digit', month: '2-digit'}) : ''; }
function dia(s) { return s ? s.substring(0, 10) : ''; }
function numero(v) { return v == null ? '—' : Number(v).toLocaleString('pt-BR', {maximumFractionDigits: 1}); }
function mapa(endereco) { return endereco ? el('a', {href: 'https://www.google.com/maps/search/?api=1&query=' + encodeURIComponent(endereco), target: '_blank'}, endereco) : null; }
function telefone(t) { return t ? el('a', {href: 'tel:' + t.replace(/[^\d+]/g, '')}, t) : null; }
function foto(nome, uri) {
  if (uri) return el('img', {class: 'foto', src: uri, alt: ''});
  const p = (nome || '?').split(/\s+/).filter(x => x);
  return el('div', {class: 'foto'}, ((p[0] || '?')[0] + (p.length > 1 ? p[p.length - 1][0] : '')).toUpperCase());
}
function mudou() { alterado = true; C.Notas.AlteradoEm = new Date().toISOString(); }
function nota(valor, definir) {
  const t = el('textarea', {placeholder: 'Anotações'});
  t.value = valor || '';
  t.oninput = () => { definir(t.value); mudou(); };
  return t;
}
function secao(pai, titulo, ...filhos) { const s = el('section', null, titulo ? el('h2', null, titulo) : null, ...filhos); pai.append(s); return s; }

function visita(pai) {
  const s = secao(pai, null);
  s.append(el('div', null, D.Tipo ? el('span', {class: 'chip info'}, D.Tipo) : null, D.Esquema ? el('span', {class: 'muted'}, D.Esquema) : null));
  if (D.Endereco) s.append(el('div', {style: 'margin-top:6px'}, mapa(D.Endereco)));
  if (D.ReuniaoMeioSemana) s.append(el('div', {class: 'muted'}, 'Meio de semana: ' + D.ReuniaoMeioSemana));
  if (D.ReuniaoFimSemana) s.append(el('div', {class: 'muted'}, 'Fim de semana: ' + D.ReuniaoFimSemana));
  const contatos = secao(pai, 'Contatos');
  for (const [rotulo, c] of [['Coordenador', D.Coordenador], ['Secretário', D.Secretario]]) {
    contatos.append(c ? el('div', {class: 'item'}, foto(c.Nome, c.Foto), el('div', {class: 'texto'}, el('div', null, el('b', null, c.Nome), ' · ', el('span', {class: 'muted'}, rotulo)),
      el('div', {class: 'muted'}, telefone(c.Telefone), c.WhatsApp ? ' · WhatsApp' : null), c.Email ? el('div', {class: 'muted'}, el('a', {href: 'mailto:' + c.Email}, c.Email)) : null))
      : el('div', {class: 'item muted'}, rotulo + ': não informado'));
  }
  if (D.Discursos.length) secao(pai, 'Discursos', ...D.Discursos.map(t => el('div', {class: 'item'}, el('div', {class: 'texto'}, el('span', {class: 'muted'}, t.Titulo + ': '), t.Texto))));
  secao(pai, 'Envios', ...D.Envios.map(e => el('span', {class: 'chip ' + (e.Ok ? 'ok' : 'pend')}, (e.Ok ? '✓ ' : '✗ ') + e.Titulo)));
  if (D.Designacoes.length) secao(pai, 'Designações e remoções', ...D.Designacoes.map(t => el('div', {class: 'item'}, el('div', {class: 'texto'}, el('span', {class: 'muted'}, t.Titulo + ': '), t.Texto))));
  if (D.Paralelas.length) secao(pai, 'Visitas paralelas', ...D.Paralelas.map(t => el('div', {class: 'item'}, t.Titulo + (t.Texto ? ' com ' + t.Texto : ''))));
  const obs = el('div', {class: 'editavel', contenteditable: 'true'});
  obs.innerHTML = C.Notas.ObservacoesHtml != null ? C.Notas.ObservacoesHtml : (D.ObservacoesHtml || '');
  obs.oninput = () => { C.Notas.ObservacoesHtml = obs.innerHTML; mudou(); };
  secao(pai, 'Observações da congregação', obs, el('div', {class: 'muted'}, 'O que for editado aqui substitui as observações gravadas, se você confirmar ao importar.'));
}

function programacao(pai) {
  const A = (D.Atividades || [])[0];
  const itens = [];
  const nomes = c => c === 1 ? [A.IrmaoAcompanhante, A.IrmaAcompanhante] : [A.Irmao, A.Irma];
  if (A) {
    const r = A.Reunioes || {};
    const semana = new Date(dia(A.Inicio) + 'T12:00:00');
    const dataDe = d => { const x = new Date(semana); x.setDate(x.getDate() + (d - semana.getDay() + 7) % 7); return x.toISOString().substring(0, 10); };
    if (r.MeioDia != null) itens.push({Dia: dataDe(r.MeioDia), Hora: r.MeioHora, Titulo: REUNIOES[0], Reuniao: REUNIOES[0]});
    if (r.FimDia != null) itens.push({Dia: dataDe(r.FimDia), Hora: r.FimHora, Titulo: REUNIOES[1], Reuniao: REUNIOES[1]});
    for (const c of A.Campo || []) itens.push({Id: c.Id, Dia: dia(c.Data), Hora: c.Hora, Titulo: 'Serviço de campo', Detalhe: c.Local});
    for (const p of A.Pastoreios || []) itens.push({Id: p.Id, Dia: dia(p.Data), Hora: p.Hora, Titulo: 'Pastoreio' + (p.Publicador ? ' · ' + p.Publicador : ''), Detalhe: [p.Acompanhante && 'com ' + p.Acompanhante, p.Local, p.Comentarios].filter(x => x).join(' · '), Endereco: p.Endereco});
    for (const e of A.Estudos || []) itens.push({Id: e.Id, Dia: dia(e.Data), Hora: e.Hora, Titulo: 'Estudo · ' + (nomes(e.Casal)[e.Pessoa] || (e.Pessoa === 1 ? 'irmã' : 'irmão')) + (e.Publicador ? ' com ' + e.Publicador : ''), Detalhe: [e.Telefone, e.Publicacao, e.Local].filter(x => x).join(' · '), Endereco: e.Endereco});
    for (const f of A.Refeicoes || []) itens.push({Id: f.Id, Dia: dia(f.Data), Hora: f.Hora, Titulo: f.Observacao || 'Refeição', Detalhe: [f.Anfitriao, f.Telefone].filter(x => x).join(' · '), Endereco: f.Endereco});
  }
  for (const c of D.Agenda || []) itens.push({Id: 'agenda-' + c.Inicio + '-' + c.Assunto, Dia: dia(c.Inicio), Hora: c.DiaInteiro ? null : c.Inicio.substring(11, 16), Titulo: c.Assunto, Detalhe: c.Local});
  const dias = [...new Set(itens.map(i => i.Dia))].sort();
  if (!dias.length) secao(pai, null, el('div', {class: 'muted'}, 'Nenhuma programação lançada para esta visita.'));
  for (const d of dias) {
    const data = new Date(d + 'T12:00:00');
    const s = secao(pai, DIAS[data.getDay()] + ' · ' + dataCurta(d));
    for (const i of itens.filter(x => x.Dia === d).sort((a, b) => (a.Hora || '99').localeCompare(b.Hora || '99'))) {
      const rotulo = `${DIAS[data.getDay()]} ${dataCurta(d)} ${i.Hora || ''} · ${i.Titulo}`;
      const atual = i.Reuniao ? C.Notas.Reunioes[i.Reuniao] : (C.Notas.Agenda[i.Id] || {}).Texto;
      const caixa = el('div');
      caixa.hidden = !atual;
      caixa.append(nota(atual, v => { if (i.Reuniao) C.Notas.Reunioes[i.Reuniao] = v; else C.Notas.Agenda[i.Id] = {Rotulo: rotulo, Texto: v}; }));
      s.append(el('div', {class: 'item'}, el('div', {class: 'hora'}, i.Hora || '—'),
        el('div', {class: 'texto'}, el('div', null, el('b', null, i.Titulo)), i.Detalhe ? el('div', {class: 'muted'}, i.Detalhe) : null,
          i.Endereco ? el('div', {class: 'muted'}, mapa(i.Endereco)) : null, caixa),
        el('button', {class: 'leve', onclick: () => { caixa.hidden = false; caixa.firstChild.focus(); }}, '✎')));
    }
  }
}

function pessoas(pai) {
  const grupos = [...new Set(D.Pessoas.map(p => p.Grupo))];
  if (!grupos.length) secao(pai, null, el('div', {class: 'muted'}, 'Ninguém cadastrado.'));
  for (const g of grupos) {
    const s = secao(pai, g);
    for (const p of D.Pessoas.filter(x => x.Grupo === g)) {
      s.append(el('div', {class: 'item'}, foto(p.Nome, p.Foto), el('div', {class: 'texto'},
        el('div', null, el('b', null, p.Nome), ' ', p.Funcao ? el('span', {class: 'chip info'}, p.Funcao) : null, p.Avaliacao ? el('span', {class: 'chip'}, 'Avaliação ' + p.Avaliacao) : null),
        p.Privilegios ? el('div', {class: 'muted'}, p.Privilegios) : null,
        p.Telefone ? el('div', {class: 'muted'}, telefone(p.Telefone), p.WhatsApp ? ' · WhatsApp' : null) : null,
        p.Email ? el('div', {class: 'muted'}, el('a', {href: 'mailto:' + p.Email}, p.Email)) : null,
        p.Potencial ? el('div', {class: 'muted'}, 'Potencial: ' + p.Potencial) : null,
        p.Comentarios ? el('div', {class: 'muted'}, 'Comentários: ' + p.Comentarios) : null,
        (p.Assuntos || []).length ? el('div', null, ...p.Assuntos.map(a => el('span', {class: 'chip pend'}, a))) : null,
        nota(C.Notas.Pessoas[p.Id], v => { C.Notas.Pessoas[p.Id] = v; }))));
    }
  }
}

function indicadores(pai) {
  secao(pai, null, el('div', {class: 'muted'}, (D.DataAnterior ? 'Comparados com a visita de ' + new Date(D.DataAnterior).toLocaleDateString('pt-BR') : 'Primeira visita registrada para esta congregação')
    + ' · ' + (D.AtualLancado ? 'valores atuais lançados' : 'valores atuais ainda não lançados')),
    el('div', {class: 'kpis'}, ...D.Kpis.map(k => {
      const delta = D.AtualLancado && k.Atual != null && k.Anterior != null ? k.Atual - k.Anterior : null;
      return el('div', {class: 'kpi'}, el('div', {class: 'muted'}, k.Titulo), el('div', {class: 'valor'}, numero(D.AtualLancado ? k.Atual : k.Anterior)),
        delta != null ? el('div', {class: delta > 0 ? 'sobe' : delta < 0 ? 'desce' : 'muted'}, (delta > 0 ? '+' : '') + numero(delta) + ' · última: ' + numero(k.Anterior))
          : el('div', {class: 'muted'}, D.AtualLancado ? 'sem visita anterior' : 'da última visita'));
    })));
  if (D.Comparativo.length) {
    const t = el('table', null, el('tr', null, el('th', null, 'Atividade'), el('th', {class: 'n'}, 'Anterior'), el('th', {class: 'n'}, 'Atual')));
    let tipo = null;
    for (const c of D.Comparativo) {
      if (c.Tipo !== tipo) { tipo = c.Tipo; t.append(el('tr', null, el('th', {colspan: '3'}, tipo))); }
      t.append(el('tr', null, el('td', null, c.Atividade), el('td', {class: 'n'}, numero(c.Anterior)), el('td', {class: 'n'}, numero(c.Atual))));
    }
    secao(pai, 'Comparativo', t);
  }
  if (D.Assistencia.length) secao(pai, 'Assistência', D.AssistenciaFonte ? el('div', {class: 'muted'}, D.AssistenciaFonte) : null,
    el('table', null, el('tr', null, el('th', null, 'Mês'), el('th', {class: 'n'}, 'Meio de semana'), el('th', {class: 'n'}, 'Fim de semana')),
      ...D.Assistencia.map(a => el('tr', null, el('td', null, a.Rotulo), el('td', {class: 'n'}, numero(a.MeioSemana)), el('td', {class: 'n'}, numero(a.FimSemana))))));
}

function abrirPdf(uri) {
  const f = new Blob([b64d(uri.substring(uri.indexOf(',') + 1))], {type: 'application/pdf'});
  window.open(URL.createObjectURL(f), '_blank');
}
function relatorios(pai) {
  for (const [rotulo, r] of [['Visita anterior', D.RelatorioAnterior], ['Esta visita', D.RelatorioAtual]]) {
    if (!r) continue;
    secao(pai, rotulo, el('div', {class: 'muted'}, r.Titulo || ''), ...(r.Paginas || []).map((p, i) => p.startsWith('data:image/')
      ? el('img', {class: 'pagina', src: p, alt: 'Página ' + (i + 1)}) : el('p', null, el('button', {class: 'leve', onclick: () => abrirPdf(p)}, 'Abrir o relatório (PDF)'))));
  }
}

function publicadores(pai) {
  for (const p of D.Publicadores) {
    const marcas = [['Ancião', p.Anciao], ['Servo', p.Servo], ['Pioneiro', p.Pioneiro], ['Pioneiro especial', p.PioneiroEspecial], ['Missionário', p.Missionario], ['Ungido', p.Ungido]]
      .filter(m => m[1]).map(m => el('span', {class: 'chip info'}, m[0]));
    const s = secao(pai, p.Nome || '', el('div', null, ...marcas, ...(p.Etiquetas || []).map(i => el('span', {class: 'chip'}, (D.Etiquetas || [])[i] || ''))),
      el('div', {class: 'muted'}, [p.Nascimento && 'Nascimento: ' + p.Nascimento, p.Batismo && 'Batismo: ' + p.Batismo].filter(x => x).join(' · ')),
      p.Anotacoes ? el('div', null, p.Anotacoes) : null, p.Recomendacao ? el('div', {class: 'muted'}, 'Recomendação: ' + p.Recomendacao) : null,
      (p.Familia || []).length ? el('div', {class: 'muted'}, p.Familia.map(f => f.Relacao + ': ' + f.Pessoa).join(' · ')) : null);
    for (const ano of p.Cartao || []) {
      s.append(el('h2', {style: 'margin-top:8px'}, 'Ano de serviço ' + ano.Ano), el('table', null,
        el('tr', null, el('th', null, 'Mês'), el('th', null, 'Participou'), el('th', {class: 'n'}, 'Estudos'), el('th', null, 'Aux.'), el('th', {class: 'n'}, 'Horas'), el('th', null, 'Observações')),
        ...(ano.Meses || []).map(m => el('tr', null, el('td', null, new Date(m.Mes).toLocaleDateString('pt-BR', {month: 'short', year: '2-digit'})), el('td', null, m.Participou ? '✓' : ''),
          el('td', {class: 'n'}, String(m.Estudos)), el('td', null, m.PioneiroAuxiliar ? '✓' : ''), el('td', {class: 'n'}, String(m.Horas)), el('td', null, m.Observacoes || '')))));
    }
  }
}

function anotacoes(pai) {
  secao(pai, 'Anotações gerais', nota(C.Notas.Geral, v => { C.Notas.Geral = v; }));
  for (const r of REUNIOES) secao(pai, r, nota(C.Notas.Reunioes[r], v => { C.Notas.Reunioes[r] = v; }));
  secao(pai, null, el('div', {class: 'muted'}, 'Toque em “Salvar” (ou “Compartilhar”) e importe o arquivo salvo no Circuit Manager: as anotações vão para o Relatório da visita e para os Comentários das pessoas.'));
}

async function pagina() {
  const json = JSON.stringify(await envelope()).replace(/</g, '\\u003c');
  const marca = 'id="painel-dados">';
  const i = MODELO.indexOf(marca) + marca.length, f = MODELO.indexOf('<\/script>', i);
  return MODELO.substring(0, i) + json + MODELO.substring(f);
}
async function arquivo() {
  let nome = decodeURIComponent(location.pathname.split('/').pop() || '');
  if (!/\.html?$/i.test(nome)) nome = 'Painel portátil.html';
  return new File([await pagina()], nome, {type: 'text/html'});
}
async function baixar() {
  const f = await arquivo(), a = el('a', {href: URL.createObjectURL(f), download: f.name});
  document.body.append(a); a.click(); a.remove(); alterado = false;
}
async function compartilhar() {
  const f = await arquivo();
  if (navigator.canShare && navigator.canShare({files: [f]})) {
    try { await navigator.share({files: [f], title: document.title}); alterado = false; } catch (e) { }
  } else await baixar();
}

function iniciar() {
  D = C.Dados;
  C.Notas = C.Notas || {};
  for (const k of ['Reunioes', 'Pessoas', 'Agenda']) C.Notas[k] = C.Notas[k] || {};
  $('cadeado').remove();
  $('titulo').textContent = D.Congregacao + (D.Numero ? ' (nº ' + D.Numero + ')' : '');
  $('sub').textContent = D.Periodo + ' · gerado em ' + new Date(D.GeradoEm).toLocaleDateString('pt-BR');
  const abas = [['Visita', visita], ['Programação', programacao], ['Pessoas', pessoas], ['Indicadores', indicadores]];
  if (D.RelatorioAnterior || D.RelatorioAtual) abas.push(['Relatórios', relatorios]);
  if ((D.Publicadores || []).length) abas.push(['Publicadores', publicadores]);
  abas.push(['Anotações', anotacoes]);
  const paineis = abas.map(([nome, montar]) => { const div = el('div', {hidden: ''}); montar(div); $('app').append(div); return div; });
  const botoes = abas.map(([nome], i) => el('button', {onclick: () => mostrar(i)}, nome));
  function mostrar(i) { paineis.forEach((p, j) => p.hidden = i !== j); botoes.forEach((b, j) => b.classList.toggle('ativo', i === j)); window.scrollTo(0, 0); }
  $('abas').append(...botoes);
  mostrar(0);
  const barra = $('barra');
  barra.hidden = false;
  barra.append(el('button', {onclick: baixar}, 'Salvar anotações'));
  if (navigator.share) barra.append(el('button', {onclick: compartilhar}, 'Compartilhar'));
  window.addEventListener('beforeunload', e => { if (alterado) { e.preventDefault(); e.returnValue = ''; } });
}

if (ENV.Conteudo) {
  C = ENV.Conteudo;
  iniciar();
} else {
  $('cadeado').hidden = false;
  if (!window.crypto || !crypto.subtle) $('erro').textContent = 'Este navegador não abre painéis protegidos. Abra o arquivo no Chrome ou no Safari.';
  $('formSenha').onsubmit = async e => {
    e.preventDefault();
    $('erro').textContent = 'Abrindo...';
    try {
      if (await abrir($('senha').value)) iniciar(); else $('erro').textContent = 'Senha incorreta.';
    } catch (x) { $('erro').textContent = 'Não foi possível abrir o painel: ' + x; }
  };
}
</script>
</body>
</html>
""";
}
